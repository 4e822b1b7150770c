/*
 * Opens a file browser for workout files and passes the chosen file's name and text to
 * WorkoutFileLoadedAction. The browser is instantiated from a Resources prefab and configured on
 * first open, then reused on later opens until CloseFilePicker drops it.
 */
using System;
using System.IO;
using Sydenor.UI.Common;
using SimpleFileBrowser;
using UnityEngine;

namespace Sydenor.UI.Workout {
    public class LoadWorkoutController: MonoBehaviour {
        private FileBrowser browser;
        
        public Action<string, string> WorkoutFileLoadedAction { get; set; } 
        
        /// <summary>
        /// Unity object truthiness: true while the reference is set and the object is not
        /// destroyed.
        /// </summary>
        public bool IsFilePickerOpen => browser;
        
        public void OpenFilePicker() {
            if (browser == null)
            {
                browser = Instantiate(Resources.Load<FileBrowser>("SimpleFileBrowserCanvas"));
                browser.SetCallback(Load);
                
                // Filters, exclusions and quick links are static settings applied each time a new
                // instance is created.
                FileBrowser.Filter filter = new FileBrowser.Filter("Workouts", new string[] {".mrc", ".erg"});
                FileBrowser.SetFilters(true, new[] {
                    filter
                });
                FileBrowser.SetDefaultFilter(filter);
                FileBrowser.SetExcludedExtensions(".lnk", ".tmp", ".zip", ".rar", ".exe");
                FileBrowser.AddQuickLink("User", Environment.GetFolderPath(Environment.SpecialFolder.UserProfile));
                FileBrowser.AddQuickLink("Sydenor", Application.dataPath);
            }
            else
            {
                browser.SetCallback(Load);
            }

            browser.Show();
        }

        public void Load(string path) {
            var file = new FileInfo(path);
            // Files over 10 MiB (10,485,760 bytes) are ignored without invoking the callback.
            if (file.Length > 10 * 1024 * 1024) return;

            var fileContent = File.ReadAllText(path);
            var filename = Path.GetFileName(path);
            // Only the file name, not the full path, goes to the callback.
            WorkoutFileLoadedAction?.Invoke(filename, fileContent);
        }
            
        public void CloseFilePicker() {
            browser.Hide();
            // Clearing the reference makes the next OpenFilePicker instantiate and configure a new
            // browser.
            browser = null;
        }
    }
}
