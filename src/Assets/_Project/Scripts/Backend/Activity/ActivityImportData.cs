/*
 * Serializable import record holding the server's process id, any error text, and a state that
 * starts as Importing.
 */
using System;

namespace Sydenor.Backend.Activity
{
    [Serializable]
    public class ActivityImportData
    {
        public string Id;

        public string Error;

        public ActivityImportState State = ActivityImportState.Importing;
    }
}
