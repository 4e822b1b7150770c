// Stand-in for SimpleFileBrowser's FileBrowser dialog. No dialog is drawn: the host names the file the user picks in
// FileBrowser.HostSelection. The frame after Show, the dialog answers: the success callback with that path if it is an
// existing file the dialog would list (see Listed), otherwise the cancel callback (as if the user closed the dialog);
// then it hides itself.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace SimpleFileBrowser
{
    public class FileBrowser : MonoBehaviour
    {
        public class Filter
        {
            public readonly string name;
            public readonly HashSet<string> extensions;

            public Filter(string name, params string[] extensions)
            {
                this.name = name;
                this.extensions = new HashSet<string>(extensions.Select(e => e.ToLowerInvariant()));
            }

            public override string ToString() => $"{name} ({string.Join(", ", extensions)})";
        }

        static readonly List<Filter> filters = new List<Filter>();
        static readonly HashSet<string> excludedExtensions = new HashSet<string>();
        static readonly Dictionary<string, string> quickLinks = new Dictionary<string, string>();
        static bool showAllFiles = true;
        static Filter defaultFilter;

        // The file the host's "user" picks in the next dialog; null cancels it.
        public static string HostSelection { get; set; }

        Action<string> onSuccess;
        Action onCancel;
        bool answerPending;

        public static void SetFilters(bool showAllFilesFilter, IEnumerable<Filter> newFilters)
        {
            showAllFiles = showAllFilesFilter;
            filters.Clear();
            if (newFilters != null) filters.AddRange(newFilters.Where(f => f != null));
        }

        public static bool SetDefaultFilter(Filter filter)
        {
            if (filter != null && !filters.Contains(filter)) return false;
            defaultFilter = filter;
            return true;
        }

        public static void SetExcludedExtensions(params string[] extensions)
        {
            excludedExtensions.Clear();
            foreach (var e in extensions ?? new string[0]) excludedExtensions.Add(e.ToLowerInvariant());
        }

        public static bool AddQuickLink(string name, string path)
        {
            if (string.IsNullOrEmpty(path) || !Directory.Exists(path) || quickLinks.ContainsKey(name)) return false;
            quickLinks[name] = path;
            return true;
        }

        public void SetCallback(Action<string> onSuccess, Action onCancel = null)
        {
            this.onSuccess = onSuccess;
            this.onCancel = onCancel;
        }

        public void Show()
        {
            gameObject.SetActive(true);
            answerPending = true;
        }

        public void Hide()
        {
            answerPending = false;
            gameObject.SetActive(false);
        }

        // Whether the dialog lists files with the extension: not excluded, and under one of the filters
        // (the default one first) unless the "All Files" filter is offered.
        static bool Listed(string extension)
        {
            if (excludedExtensions.Contains(extension)) return false;
            if (showAllFiles || filters.Count == 0) return true;
            return (defaultFilter?.extensions.Contains(extension) ?? false) || filters.Any(f => f.extensions.Contains(extension));
        }

        void Update()
        {
            if (!answerPending) return;
            answerPending = false;
            string picked = HostSelection;
            bool ok = !string.IsNullOrEmpty(picked) && File.Exists(picked) && Listed(Path.GetExtension(picked).ToLowerInvariant());
            var success = onSuccess;
            var cancel = onCancel;
            Hide();
            if (ok) success?.Invoke(Path.GetFullPath(picked));
            else cancel?.Invoke();
        }
    }
}
