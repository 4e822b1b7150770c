/*
 * Drives a two-list screen where the user picks a classic trainer's resistance level and wheel
 * size before continuing. SetTrainer must run after Awake, which caches the screen it uses, and
 * before the load started in Start reads the helper's brand and name. Loading fetches trainers,
 * keeps the matching classic ones, derives their resistance levels, fills the features list and
 * selects its first row. Choosing a feature refills the values list, and choosing a value writes
 * it into both the features list and the ClassicTrainerHelper. Once every needed value is set the
 * screen is told, and Continue or NavigateBack hand control back through OkAction or CancelAction.
 */
using Caliburn.Micro;
using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.UI.Device.TireSize;
using PeldaRia.UI.FlashMessage;
using PeldaRia.UI.ListView;
using Sydenor.Backend.Device.ClassicTrainers;
using Sydenor.Backend.Device.Trainers;
using Sydenor.Backend.Device.Trainers.Extensions;
using Sydenor.UI.Factories;
using PeldaRia.UI.Controller;
using UnityEngine.Events;

namespace Sydenor.UI.Device.ClassicTrainers
{
    public class SelectTrainerFeaturesScreenController : ScreenController
    {
        private TrainerManager trainerManager;
        private List<TrainerData> trainers;
        private ClassicTrainerHelper trainerHelper;
        private SelectTrainerFeaturesScreen screen;
        /// <summary>
        /// Null means the matched trainers define no resistance levels. The field starts as an
        /// empty, non-null list, so ResistanceLevelSupported reports true until SetResistanceLevels
        /// replaces it.
        /// </summary>
        private List<String> resistanceLevels = new List<string>();
        public TrainerFeatureType SelectedFeatureType { get; private set; } = TrainerFeatureType.WheelSize;

        public Action<ClassicTrainerHelper> OkAction;
        public Action CancelAction;

        private bool Debug
        {
            get { return log.IsDebugEnabled; }
        }

        protected override void Awake()
        {
            base.Awake();
            trainerManager = IoC.Get<TrainerManager>(null);
            screen = GetComponent<SelectTrainerFeaturesScreen>();
        }

        protected override void Start()
        {
            base.Start();
            LoadTrainers();
        }

        /// <summary>
        /// Because this is async void, it runs unawaited from Start and from the retry button, and
        /// no caller receives its exceptions.
        /// </summary>
        private async void LoadTrainers()
        {
            screen.SetProgress(true);
            IReadOnlyList<TrainerData> allTrainers = await trainerManager.GetFreshTrainersAsync();
            // The screen may be destroyed during the await; returning here avoids touching
            // destroyed components.
            if (IsDestroyed)
                return;

            if (allTrainers == null)
            {
                // Falls back to the manager's already-held list when the fresh fetch yields null.
                allTrainers = trainerManager.GetTrainers();
            }

            if (allTrainers == null)
            {
                if (Debug)
                    log.Debug("Trainers load failed");
                UIFlashMessage flashMessage = FlashMessageFactory.CreateError(I18n.Settings.Get("classicTrainersSynchronizationFailed"), FlashMessageLocation.Bottom, 0);
                flashMessage.HideButton.Text = I18n.General.Get("tryAgainButton");
                // The retry button re-runs this whole method, including showing the progress
                // indicator.
                flashMessage.HideButton.OnClick.AddListener(LoadTrainers);
                flashMessage.Show();
            }
            else
            {
                // Several entries can match one brand and name; their differing resistance levels
                // become the level choices.
                trainers = allTrainers
                    .Where(data => data.IsClassicTrainer() && data.Brand == trainerHelper.Brand && data.Name == trainerHelper.Name)
                    .ToList();

                if (trainers.Count == 0)
                {
                    log.Error("Trainer " + trainerHelper.Brand + " " + trainerHelper.Name + " not found");
                    // NavigateBack only invokes CancelAction.
                    NavigateBack();
                    return;
                }

                SetResistanceLevels();
                SetFeaturesList();
                // Row 0 is the resistance level when levels exist and the wheel size otherwise, so
                // this call also fills the values list for that feature.
                FeatureSelectionChanged(0, 0);
            }

            screen.SetProgress(false);
        }

        public bool ResistanceLevelSupported
        {
            get { return resistanceLevels != null; }
        }

        private void CheckAndPerformAllFeaturesSelected()
        {
            // Calls FeaturesSelected only when a tire size is set and either no resistance level
            // is needed or one is chosen; an empty string counts as unchosen.
            if (!ResistanceLevelSupported || !String.IsNullOrEmpty(trainerHelper.ResistanceLevel))
            {
                if (trainerHelper.TireSize != null)
                    screen.FeaturesSelected();
            }
        }

        private void SetFeaturesList()
        {
            var featureList = new List<TrainerFeature>();
            if (ResistanceLevelSupported)
            {
                // Added first so it takes row 0 whenever levels exist.
                featureList.Add(new TrainerFeature(TrainerFeatureType.ResistanceLevel, I18n.Settings.Get("classicTrainersResistanceLevel"), trainerHelper.ResistanceLevel));
                SelectedFeatureType = TrainerFeatureType.ResistanceLevel;
            }
            featureList.Add(new TrainerFeature(TrainerFeatureType.WheelSize, I18n.Settings.Get("classicTrainersWheelSize"), trainerHelper.TireSize?.Name));

            (screen.FeaturesListView.DataSource as FeaturesListViewDataSource).Data = featureList;

            CheckAndPerformAllFeaturesSelected();
        }

        private void SetLevelsListValues()
        {
            int preselectedLevel;
            // Both branches share one values list view and only swap the list in its data source.
            if (SelectedFeatureType == TrainerFeatureType.ResistanceLevel)
            {
                (screen.LevelsListView.DataSource as LevelsListViewDataSource).Data = resistanceLevels;
                preselectedLevel = GetPreselectedResistanceLevel(resistanceLevels);
            }
            else
            {
                // Tire size names in TireSizeHelper order; FeatureValueSelectionChanged maps a
                // chosen name back to its size.
                var tireSizes = TireSizeHelper.TireSizes.Select(ts => ts.Name).ToList();
                (screen.LevelsListView.DataSource as LevelsListViewDataSource).Data = tireSizes;
                preselectedLevel = GetPreselectedWheelSize(tireSizes);
            }

            //Select preselected level
            if (preselectedLevel >= 0)
                screen.LevelsListView.SelectItem(new ListViewPath(0, preselectedLevel));
            else
                screen.LevelsListView.DeselectAllItems();
            screen.LevelsListView.ReloadData();
        }

        public void NavigateBack()
        {
            CancelAction?.Invoke();
        }

        public void Continue()
        {
            // Picks the first trainer with the helper's brand and name and, when levels exist, the
            // chosen level; the result is null when none matches.
            trainerHelper.TrainerData = trainers.FirstOrDefault(data => data.Brand == trainerHelper.Brand && data.Name == trainerHelper.Name && (resistanceLevels == null || data.ResistanceLevel == trainerHelper.ResistanceLevel));

            OkAction?.Invoke(trainerHelper);
        }

        private List<string> GetTrainerResistanceLevels()
        {
            var trainers = this.trainers;
            // Sorts levels as strings, so "10" comes before "2". Trainers without a level are
            // skipped and repeated levels stay repeated. Returns null only if trainers has not
            // been loaded.
            return trainers?.Where(t => t.ResistanceLevel != null)
                .OrderBy(t => t.ResistanceLevel)
                .Select(t => t.ResistanceLevel)
                .ToList();
        }

        public void SetTrainer(ClassicTrainerHelper trainerHelper)
        {
            this.trainerHelper = trainerHelper;
            screen.SetSelectedTrainerName(trainerHelper.Brand + " " + trainerHelper.Name);
        }

        private void SetResistanceLevels()
        {
            var levels = GetTrainerResistanceLevels();
            // An empty list becomes null, marking resistance levels as unsupported.
            this.resistanceLevels = levels.Any() ? levels : null;
            if (trainerHelper.ResistanceLevel == null)
            {
                // A single available level is chosen automatically, e.g. ["3"] sets
                // ResistanceLevel to "3"; an existing choice is left as it is.
                if (resistanceLevels?.Count == 1)
                    trainerHelper.ResistanceLevel = resistanceLevels[0];
            }
        }

        public void FeatureValueSelectionChanged(int section, int row)
        {
            // The row indexes whichever values list is shown, which belongs to
            // SelectedFeatureType.
            string value = (screen.LevelsListView.DataSource as LevelsListViewDataSource).Data[row];

            var featureDataSource = screen.FeaturesListView.DataSource as FeaturesListViewDataSource;
            var features = featureDataSource.Data;
            if (SelectedFeatureType == TrainerFeatureType.ResistanceLevel)
            {
                var feature = features.FirstOrDefault(f => f.TrainerFeatureType == TrainerFeatureType.ResistanceLevel);
                if (feature != null)
                    feature.SelectedValue = value;
                trainerHelper.ResistanceLevel = value;
            }
            else
            {
                // Any feature other than resistance level is taken to be the wheel size entry.
                var feature = features.FirstOrDefault(f => f.TrainerFeatureType != TrainerFeatureType.ResistanceLevel);
                if (feature != null)
                    feature.SelectedValue = value;
                // The name match ignores case; if nothing matches, TireSize becomes null.
                trainerHelper.TireSize = TireSizeHelper.TireSizes.FirstOrDefault(size => size.Name.Equals(value, StringComparison.OrdinalIgnoreCase));
            }

            // Both lists are reloaded so the feature row shows its new value and the values list
            // shows its new selection.
            screen.FeaturesListView.ReloadData();
            screen.LevelsListView.ReloadData();

            CheckAndPerformAllFeaturesSelected();
        }

        public void FeatureSelectionChanged(int section, int row)
        {
            var feature = (screen.FeaturesListView.DataSource as FeaturesListViewDataSource).Data[row];
            // Switching the feature also resets the values list selection to the helper's current
            // value for that feature.
            SelectedFeatureType = feature.TrainerFeatureType;
            screen.SetSelectedFeature(feature.FeatureName);
            screen.FeaturesListView.ReloadData();
            SetLevelsListValues();
        }

        private int GetPreselectedResistanceLevel(List<String> levels)
        {
            if (trainerHelper.ResistanceLevel == null)
                return -1;
            return levels.IndexOf(trainerHelper.ResistanceLevel);
        }

        private int GetPreselectedWheelSize(List<String> tireSizes)
        {
            if (trainerHelper.TireSize == null)
                return -1;
            return tireSizes.IndexOf(trainerHelper.TireSize.Name);
        }
    }

    public class TrainerFeature
    {
        public TrainerFeatureType TrainerFeatureType { get; }
        public string FeatureName { get; }
        public string SelectedValue { get; set; }

        public TrainerFeature(TrainerFeatureType trainerFeatureType, string featureName, string selectedValue = null)
        {
            TrainerFeatureType = trainerFeatureType;
            FeatureName = featureName;
            SelectedValue = selectedValue;
        }
    }
}
