/*
 * Holds the finished training and its activity for the summary screen and turns screen actions
 * into manager calls. Saving imports the saved activity, discarding deletes it, and updating FTP
 * writes the test's new value to the user. SetActivityData must come first, because these calls
 * read the fields it stores.
 */
using System;
using Caliburn.Micro;
using Sydenor.Backend;
using Sydenor.Backend.Activity;
using Sydenor.Backend.Training;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.Training.Sample;
using Sydenor.Backend.User;
using Sydenor.UI;
using Sydenor.UI.Workout.Chart;
using PeldaRia.UI.Controller;
using UnityEngine;

namespace Sydenor.UI.Workout.Activity {
	public class ActivityDetailScreenController : ScreenController {
		private ActivityDetailScreen screen;
		
		private WorkoutTraining training;
		private ActivityData activity;
		
		private IUserManager userManager;
		private IActivityManager activityManager;
		
		protected override void Awake() {
			base.Awake();

			// The screen adds this component in its own Awake, so GetComponent finds the screen on
			// the same GameObject.
			screen = GetComponent<ActivityDetailScreen>();
 
			userManager = IoC.Get<IUserManager>();
			activityManager = IoC.Get<IActivityManager>();
		}

		public ActivityFtpTestResult ActivityFtpTestResult => activity.FtpTestResult;

		public async void SaveWorkout() {
			// A null saved activity means nothing is imported. Because this method is async void,
			// callers continue before it finishes.
			var savedActivity = await training.GetSavedActivity();
			if (savedActivity != null) {
				activityManager.StartImport(savedActivity);
			}
		}
		
		public async void DiscardWorkout() {
			var savedActivity = await training.GetSavedActivity();
			if (savedActivity != null) {
				activityManager.DeleteActivity(savedActivity);
			}
		}
		
		public void UpdateFtp() {
			userManager.Save(user => user.Ftp = activity.FtpTestResult.NewValue);
		}

		public void SetActivityData(WorkoutTraining training, ActivityData activity, WorkoutEffortPlotData effortData) {
			this.training = training;
			this.activity = activity;
			
			screen.DisplayName = training.Workout.Name;

			screen.Set(training.MainRider, activity, training.Workout, effortData);
		}

		public void RateWorkout(int rating) {
			Debug.Log($"Rate workout, rating = {rating}, TODO: API method does not exist at the moment");
		}
	}
}
