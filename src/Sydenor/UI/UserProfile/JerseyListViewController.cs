/*
 * Loads the jersey catalogue when the component starts, filters it by the user's career level,
 * lock state and gender, and pushes the result to JerseyListView. Only the cycling sport profile
 * fetches jerseys; other profiles get an empty list. The setup screen also calls ChangeGender when
 * the gender picker changes, which re-filters the already loaded list.
 */
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;
using Sydenor.Backend.AR;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using PeldaRia.UI.Controller;
using UnityEngine;

namespace Sydenor.UI.UserProfile
{
    public class JerseyListViewController : ViewController
    {
        private ARManager arManager;
        private IUserManager userManager;

        private JerseyListView view;

        private IReadOnlyList<ARJerseyData> filteredJerseys;
        private IReadOnlyList<ARJerseyData> allJerseys;

        private SportProfile currentSportProfile;

        protected override void Awake()
        {
            base.Awake();
            
            view = GetComponent<JerseyListView>();
            
            arManager = IoC.Get<ARManager>();
            userManager = IoC.Get<IUserManager>();

            // The sport profile is read once here, so a later change to it does not affect this
            // instance.
            currentSportProfile = userManager.GetSettings().SelectedSportProfile;
        }

        protected override void Start()
        {
            base.Start();
            LoadJerseys();
        }

        public void ChangeGender(UserGender gender)
        {
            UserData user = userManager.GetUser();

            // Before the load finishes, allJerseys is null and the previous filtered list (null at
            // first) is pushed unchanged.
            if (allJerseys != null)
            {
                // Career jerseys are kept only when their level equals the user's career order;
                // non-career jerseys pass that filter regardless.
                filteredJerseys = allJerseys
                    .Where(j => !j.Career || j.CareerLevel == user.Career.Order)
                    .Where(j => !j.Locked)
                    .Where(j => j.IsAvailableForGender(gender)).ToList();
            }
            UpdateView();
        }

        /// <summary>
        /// Because this is async void, the caller does not wait, and the view may be destroyed by
        /// the time the await resumes.
        /// </summary>
        private async void LoadJerseys()
        {
            view.ShowWaitingIndicator(true);
            
            if (currentSportProfile == SportProfile.Cycling)
            {
                allJerseys = await arManager.GetJerseyList();
            }
            else
            {
                allJerseys = new ARJerseyData[] { };
            }
            
            ChangeGender(userManager.GetUser().Gender);
        }
        
        private void UpdateView()
        {
            // Guards against the view having been destroyed while the jersey list was loading.
            if (view.IsDestroyed())
            {
                return;
            }
            
            view.UpdateView(filteredJerseys);
            view.ShowWaitingIndicator(false);
        }
    }
}
