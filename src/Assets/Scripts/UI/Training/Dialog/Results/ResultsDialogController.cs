/*
 * Builds the list the dialog shows. It copies the input (null becomes empty), adds the user's
 * result if missing, sorts by time and keeps the fastest five. It passes them with the user's
 * jersey color to the ResultsDialog fetched from the same GameObject in Awake.
 */
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Route.Detail;
using PeldaRia.UI.Controller;
using UnityEngine;
using Caliburn.Micro;
using Sydenor.Backend.User;
using Sydenor.Utils;
using IoC = Caliburn.Micro.IoC;

namespace Sydenor.UI.Training.Dialog.Results
{
    public class ResultsDialogController : ViewController
    {
        private ResultsDialog view;

        private IUserManager userManager;

        protected override void Awake()
        {
            base.Awake();

            view = GetComponent<ResultsDialog>();

            userManager = IoC.Get<IUserManager>();
        }

        public void SetResults(List<UserSplitResultData> allResults, UserSplitResultData userResult)
        {
            var results = allResults == null ? new List<UserSplitResultData>() : new List<UserSplitResultData>(allResults);

            if (!results.Contains(userResult))
            {
                results.Add(userResult);
            }

            // A user slower than five others drops out of this list but still appears in the
            // dialog's own user row.
            results = results.OrderBy(r => r.Time).Take(5).ToList();

            var userColor = ColorUtils.FromHex(userManager.GetUser().JerseyColor);

            view.SetResults(results, userResult, userColor);
        }
    }
}
