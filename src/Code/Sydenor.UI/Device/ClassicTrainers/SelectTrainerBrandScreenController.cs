/*
 * Drives the brand picker. On Start it fetches trainers from TrainerManager, falls back to the
 * cached list, and shows a retry message if both are null. Otherwise it keeps only classic
 * trainers and fills the screen's brand list. The ClassicTrainerHelper given through SetTrainer is
 * the shared state: its Brand and Name preselect rows, brand and trainer taps overwrite them, and
 * picking a trainer passes the helper to OkAction. The screen owns the list views; this class only
 * sets their data, sets their selection and reloads them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Caliburn.Micro;
using I18nPortable;
using Sydenor.Backend.Device.ClassicTrainers;
using Sydenor.Backend.Device.Trainers;
using Sydenor.Backend.Device.Trainers.Extensions;
using Sydenor.UI.Factories;
using PeldaRia.UI.Controller;
using PeldaRia.UI.FlashMessage;
using PeldaRia.UI.ListView;
using UnityEngine.Events;


namespace Sydenor.UI.Device.ClassicTrainers
{
    public class SelectTrainerBrandScreenController : ScreenController
    {
        private TrainerManager trainerManager;

        /// <summary>
        /// Null until a load succeeds, and while it is null GetTrainerBrands and GetTrainers return
        /// null.
        /// </summary>
        private List<TrainerData> trainers;

        private ClassicTrainerHelper trainerHelper;

        private SelectTrainerBrandScreen screen;

        public Action<ClassicTrainerHelper> OkAction;
        public Action                       CancelAction;

        /// <summary>
        /// Checked before log.Debug so the call is skipped when debug output is off.
        /// </summary>
        private bool Debug => log.IsDebugEnabled;

        protected override void Awake()
        {
            base.Awake();

            trainerManager = IoC.Get<TrainerManager>();
            // The screen is a sibling component on the same object, and the screen's own Awake
            // adds this controller to it.
            screen         = GetComponent<SelectTrainerBrandScreen>();
        }

        protected override void Start()
        {
            base.Start();

            LoadTrainers();
        }

        /// <summary>
        /// Declared async void so it can also serve directly as the retry button's listener. The
        /// spinner is hidden after both success and failure, but not when the component was
        /// destroyed during the await.
        /// </summary>
        private async void LoadTrainers()
        {
            screen.SetProgress(true);

            var freshTrainers = await trainerManager.GetFreshTrainersAsync();
            // Stops before touching views that may already be gone if the screen was destroyed
            // while the fetch was pending.
            if (IsDestroyed)
            {
                return;
            }

            if (freshTrainers == null)
            {
                freshTrainers = trainerManager.GetTrainers();
            }

            if (freshTrainers == null)
            {
                if (Debug)
                {
                    log.Debug("Trainers load failed");
                }

                var errorMessage = FlashMessageFactory.CreateError(I18n.Settings.Get("classicTrainersSynchronizationFailed"), FlashMessageLocation.Bottom, 0);
                errorMessage.HideButton.Text = I18n.General.Get("tryAgainButton");
                // Retry re-enters this method, which shows the spinner again and repeats the whole
                // fresh-then-cached chain.
                errorMessage.HideButton.OnClick.AddListener(LoadTrainers);
                errorMessage.Show();
            }
            else
            {
                // Every later brand and name lookup works on this filtered list.
                trainers = freshTrainers.Where(data => data.IsClassicTrainer()).ToList();

                ShowTrainersBrands();
            }

            screen.SetProgress(false);
        }


        /// <summary>
        /// Featured trainers come first, because !IsFeatured is false for them and false sorts
        /// before true; within each group trainers are ordered by brand. GroupBy keeps the order of
        /// first occurrence, so a brand is placed by its earliest trainer. Example: B(featured), A,
        /// C(featured), B sort to B, C, A, B and group to B, C, A.
        /// </summary>
        private List<string> GetTrainerBrands()
        {
            return trainers?.OrderBy(t => !t.IsFeatured).ThenBy(t => t.Brand).GroupBy(t => t.Brand).Select(tt => tt.First().Brand).ToList();
        }

        /// <summary>
        /// Names for one brand, sorted, with duplicate names collapsed to a single row.
        /// </summary>
        private List<string> GetTrainers(string brand)
        {
            return trainers?.Where(t => t.Brand == brand).OrderBy(t => t.Name).GroupBy(t => t.Name).Select(t => t.First().Name).ToList();
        }


        private void ShowTrainersBrands()
        {
            var trainerBrands = GetTrainerBrands();

            (screen.BrandsListView.DataSource as BrandsListViewDataSource).Data = trainerBrands;

            // Uses the private overload so that the helper's existing Name and ResistanceLevel
            // survive, which lets the trainer row be preselected as well.
            int trainerBrandIndex = GetPreselectedBrand(trainerBrands);
            if (trainerBrandIndex >= 0)
            {
                screen.BrandsListView.SelectItem(new ListViewPath(0, trainerBrandIndex));

                BrandSelectionChanged();
            }
            else
            {
                screen.BrandsListView.ReloadData();
            }
        }

        /// <summary>
        /// The section argument is ignored, and row indexes the brand data source. Name and
        /// ResistanceLevel are cleared because they belonged to the previous brand.
        /// </summary>
        public void BrandSelectionChanged(int section, int row)
        {
            var trainerBrandsSource = screen.BrandsListView.DataSource as BrandsListViewDataSource;

            trainerHelper.Brand           = trainerBrandsSource.Data[row];
            trainerHelper.Name            = null;
            trainerHelper.ResistanceLevel = null;

            BrandSelectionChanged();
        }

        /// <summary>
        /// Reloads the brand list so the new selection is drawn, then refills the trainers list for
        /// the helper's Brand. It selects the helper's Name when that name is in this brand and
        /// clears the selection otherwise, then brightens the list from its initial White10.
        /// </summary>
        private void BrandSelectionChanged()
        {
            screen.BrandsListView.ReloadData();

            screen.SetSelectedTrainerBrand(trainerHelper.Brand);

            var trainerNames = GetTrainers(trainerHelper.Brand);

            var trainersListViewDataSource = screen.TrainersListView.DataSource as TrainersListViewDataSource;
            trainersListViewDataSource.Data = trainerNames;

            int trainerNameIndex = GetPreselectedTrainer(trainerNames);
            if (trainerNameIndex >= 0)
            {
                screen.TrainersListView.SelectItem(new ListViewPath(0, trainerNameIndex));
            }
            else
            {
                screen.TrainersListView.DeselectAllItems();
            }

            screen.TrainersListView.ReloadData();

            screen.TrainersListView.BackgroundColor = Colors.White25;
        }

        /// <summary>
        /// Choosing the trainer that is already set keeps ResistanceLevel, while a different
        /// trainer resets it. OkAction fires in both cases.
        /// </summary>
        public void TrainerSelectionChanged(int section, int row)
        {
            var trainersListViewDataSource = screen.TrainersListView.DataSource as TrainersListViewDataSource;
            var selectedTrainer = trainersListViewDataSource.Data[row];

            if (selectedTrainer != trainerHelper.Name)
            {
                screen.TrainersListView.ReloadData();

                trainerHelper.Name            = selectedTrainer;
                trainerHelper.ResistanceLevel = null;
            }

            OkAction?.Invoke(trainerHelper);
        }

        /// <summary>
        /// Has to run before loading finishes, because GetPreselectedBrand reads trainerHelper
        /// without a null check; CreateScreen calls it right after creation.
        /// </summary>
        public void SetTrainer(ClassicTrainerHelper trainerHelper)
        {
            this.trainerHelper = trainerHelper;
        }

        /// <summary>
        /// Returns -1 when no brand is set or when the set brand is not among the classic brands,
        /// and in either case no row is preselected.
        /// </summary>
        private int GetPreselectedBrand(List<string> trainerBrands)
        {
            if (trainerHelper.Brand == null)
            {
                return -1;
            }

            return trainerBrands.IndexOf(trainerHelper.Brand);
        }

        /// <summary>
        /// Same rule as for brands: -1 when no name is set or the name is not in this brand.
        /// </summary>
        private int GetPreselectedTrainer(List<string> trainerNames)
        {
            if (trainerHelper.Name == null)
            {
                return -1;
            }

            return trainerNames.IndexOf(trainerHelper.Name);
        }
    }
}
