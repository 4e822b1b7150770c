/*
 * Serializable challenge record built from API JSON; the Id and LastRefreshed fields come from
 * RefreshableData.
 */
using System;
using PeldaRia.Utils;
using Sydenor.Backend.Storage;

namespace Sydenor.Backend.Challenge
{
    [Serializable]
    public class ChallengeData : RefreshableData
    {
        public DateTime DateFrom;
        public DateTime DateTo;
        public string Title;
        public string Descshort;
        public string LogoUrl;
        public int RacersCount;
        public bool IsCompleted;
        public bool IsSigned;
        /// <summary>
        /// Unknown or missing status text from the API becomes Planned.
        /// </summary>
        public ChallengeStatus Status;
    }
}
