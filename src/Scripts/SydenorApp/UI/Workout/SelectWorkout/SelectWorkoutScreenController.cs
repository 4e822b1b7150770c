/*
 * Drives the workout selection screen. It loads the category list, a recommended row and the
 * workouts of the selected category, and shows null placeholder entries until WorkoutManager
 * answers, either from its cache or later through the two refresh messages handled below.
 * GetCategories and GetCategoryItems return cached data at once, plus a willLoad flag saying a
 * fetch is pending, and the handlers finish those loads. Four loading flags are shared by every
 * load path, and CheckActivityIndicator shows the activity indicator while any of them is set. The
 * recommended row merges TrainingPeaks workouts of the day with the items of category 13, and it
 * is redrawn only once both loads are done.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AiUnity.Common.Extensions;
using Caliburn.Micro;
using Sydenor.Backend.Category;
using Sydenor.Backend.TrainingPeaks;
using Sydenor.Backend.User;
using Sydenor.Backend.Workout;
using Sydenor.UI.Common;
using Sydenor.UI.Workout.Common;
using Sydenor.UI.Workout.Dialogs;
using Sydenor.UI.Workout.FlashMessage;
using Sydenor.UI.Workout.WorkoutDetail;
using PeldaRia.UI;
using PeldaRia.UI.Controller;

namespace Sydenor.UI.Workout.SelectWorkout
{
  /// <summary>
  /// Both message handlers are implemented explicitly, so they are reachable only through the
  /// IHandle interfaces.
  /// </summary>
  public class SelectWorkoutScreenController : ScreenController,
                                               IHandle<WorkoutCategoriesRefreshedMessage>,
                                               IHandle<WorkoutsCategoryItemsRefreshedMessage>
  {
    private WorkoutManager                workoutManager;
    private IUserManager                  userManager;
    private TrainingPeaksManager          trainingPeaksManager;
    private SelectWorkoutScreen           screen;
    private LoadWorkoutController         loadWorkoutController;
    /// <summary>
    /// Null means no recommended data at all, which UpdateRecommendedWorkouts treats differently
    /// from an empty list.
    /// </summary>
    private IReadOnlyList<WorkoutData>    cachedRecommendedWorkouts;
    /// <summary>
    /// Kept so that a refresh message with null Data can still redraw the last known items of the
    /// selected category.
    /// </summary>
    private IReadOnlyList<WorkoutData>    cachedSelectedWorkouts;
    /// <summary>
    /// Null until TrainingPeaks answers; IsTrainingPeaksWorkoutOfDay matches entries against the
    /// workouts shown in the recommended row.
    /// </summary>
    private IReadOnlyList<TrainingPeaksData> trainingPeaksWorkoutsOfDay;
    /// <summary>
    /// The received categories with the FTP tests entry inserted at index 1, so the indexes coming
    /// from the screen refer to this list and not to cachedCategories.
    /// </summary>
    private List<CategoryData>                    shownCategories;
    private IReadOnlyList<CategoryData>           cachedCategories;
    /// <summary>
    /// LoadWorkoutsFromCategory treats -1 as the locally built FTP tests list, and the categories
    /// handler treats -1 as its initial-load case.
    /// </summary>
    private int selectedCategoryId = -1;
    private bool                          loadingCategories;
    private bool                          loadingSelectedWorkouts;
    private bool                          loadingRecommendedWorkouts;
    private bool                          loadingWorkoutsOfDay;
    /// <summary>
    /// Null until a TrainingPeaks request ends; false after an authorization failure, true once
    /// workouts of the day were received.
    /// </summary>
    private bool?                         trainingPeaksConnected;
    /// <summary>
    /// Zero until fetched; after that the FTP tests list is built without asking the user manager
    /// again.
    /// </summary>
    private int                           userBaseFtp;
    
    /// <summary>
    /// Number of null placeholder entries shown in the recommended row while it loads.
    /// </summary>
    private const int BigPlaceholderCount = 2;
    
    public LoadWorkoutController LoadWorkoutController => loadWorkoutController;

    public bool SupportsAddWorkout => true;

    protected override void Awake()
    {
      base.Awake();

      workoutManager       = IoC.Get<WorkoutManager>();
      userManager          = IoC.Get<IUserManager>();
      trainingPeaksManager = IoC.Get<TrainingPeaksManager>();
      screen               = GetComponent<SelectWorkoutScreen>();
      loadWorkoutController = this.AddComponent<LoadWorkoutController>();
      // The load controller reports a picked file's name and content here, which starts the
      // import.
      loadWorkoutController.WorkoutFileLoadedAction = ImportWorkout;
    }

    protected override void Start()
    {
      base.Start();

      // The first load is not a retry, so an empty cache with a pending fetch shows the full
      // loading indicator, and cancelling it closes the screen.
      LoadCategories(false);
    }

    public void AddWorkout()
    {
      loadWorkoutController.OpenFilePicker();
    }

    public void SelectCategory(int index)
    {
      // The index refers to shownCategories, where index 1 is the FTP tests entry.
      selectedCategoryId = shownCategories[index].Id;
      LoadWorkoutsFromCategory(selectedCategoryId);
    }

    public async void ShowWorkoutDetailScreen(WorkoutData workout)
    {
      WorkoutDetailScreen workoutDetailScreen;

      // A workout of the day is first imported into the library, and the detail screen is then
      // opened with the imported copy under category 11, the category that the import marks as
      // expired.
      if (IsTrainingPeaksWorkoutOfDay(workout, out int trainingPeaksWorkoutId))
      {
        WorkoutData trainingPeaksWorkout = await ImportTrainingPeaksWorkout(trainingPeaksWorkoutId);
        // The component may be destroyed while awaiting; a null result means failure or
        // cancellation, and ImportTrainingPeaksWorkout has already shown any error.
        if (IsDestroyed)
          return;
        if (trainingPeaksWorkout is null)
          return;

        workoutDetailScreen = UIScreen.CreateScreen<WorkoutDetailScreen>();
        workoutDetailScreen.Controller.Set(trainingPeaksWorkout, 11, userBaseFtp);
      }
      else
      {
        workoutDetailScreen = UIScreen.CreateScreen<WorkoutDetailScreen>();
        workoutDetailScreen.Controller.Set(workout, selectedCategoryId, userBaseFtp);
      }

      ScreensController.Push(workoutDetailScreen);
    }

    public async void UpdateWorkout(int workoutId, string workoutName, string workoutDescription)
    {
      await workoutManager.UpdateWorkout(workoutId, workoutName, workoutDescription, CancellationToken.None);

      if (IsDestroyed)
        return;

      // Category 2 is marked expired and reloaded only when it is the selected one.
      ForceLoadWorkoutsFromCategory(2);
    }

    public async void DeleteWorkout(int workoutId)
    {
      await workoutManager.DeleteWorkout(workoutId);
    }

    public void RetryLoadCategories()
    {
      // With retry set, a pending fetch only raises loadingCategories for the activity indicator
      // instead of showing the full loading overlay.
      LoadCategories(retry: true);
    }

    public void RetryLoadRecommendedWorkouts()
    {
      LoadRecommendedWorkouts();
    }

    public void RetryLoadCategorizedWorkouts()
    {
      LoadWorkoutsFromCategory(selectedCategoryId);
    }

    private async void LoadTrainingPeaksWorkoutsOfDay()
    {
      try
      {
        // The flag is set before the first await, so LoadRecommendedWorkouts, which calls this
        // without awaiting, sees it as set.
        loadingWorkoutsOfDay = true;
        CheckActivityIndicator();

        trainingPeaksWorkoutsOfDay = await trainingPeaksManager.GetTrainingPeaksWorkoutsOfDay(includeUnsupported: false, CancellationToken.None);
      }
      catch (ApiNotAuthorizedException)
      {
        // On an authorization failure the list keeps its previous value and the connection is
        // marked false.
        trainingPeaksConnected = false;
      }

      loadingWorkoutsOfDay = false;

      if (IsDestroyed)
        return;

      if (trainingPeaksWorkoutsOfDay is not null)
        trainingPeaksConnected = true;

      CheckActivityIndicator();

      // If category 13 is still loading, this call returns early and the items handler redraws the
      // row later.
      UpdateRecommendedWorkouts();
    }

    private void UpdateRecommendedWorkouts()
    {
      // The placeholders set by LoadRecommendedWorkouts stay until both sources have finished.
      if (loadingRecommendedWorkouts || loadingWorkoutsOfDay)
        return;

      // When both sources are null, the row gets null instead of a list; two empty lists pass this
      // check and give an empty list.
      if (trainingPeaksWorkoutsOfDay is null && cachedRecommendedWorkouts is null)
      {
        screen.SetRecommendedWorkouts(null);
        return;
      }

      // Merge TrainingPeaks workouts of day and recommended workouts together
      List<WorkoutData> workouts = new List<WorkoutData>();
      // TrainingPeaks workouts come first: for example, one workout of the day and four
      // recommended give five entries, the TrainingPeaks one at index 0.
      if (!trainingPeaksWorkoutsOfDay.IsNullOrEmpty())
        workouts.AddRange(trainingPeaksWorkoutsOfDay.Select(wod => wod.Workout));
      if (!cachedRecommendedWorkouts.IsNullOrEmpty())
        workouts.AddRange(cachedRecommendedWorkouts);

      screen.SetRecommendedWorkouts(workouts);
    }

    private async void ImportWorkout(string fileName, string content)
    {
      // The token is kept so that a null result can tell a cancelled import apart from a failed
      // one.
      CancellationTokenSource cts = new CancellationTokenSource();
      CancellationToken cancellationToken = cts.Token;

      screen.ShowLoadingIndicator(string.Empty, cts.Cancel);

      WorkoutImportResultData importedWorkout = await workoutManager.ImportWorkout(fileName, content, cancellationToken);
      cts.Dispose();

      if (IsDestroyed)
        return;

      screen.HideLoadingIndicator();

      // A null result after cancellation shows nothing; a null result without cancellation shows
      // an error flash message.
      if (importedWorkout is not null)
      {
        screen.ShowWorkoutImportDialog(importedWorkout);
      }
      else if (!cancellationToken.IsCancellationRequested)
      {
        WorkoutFlashMessageFactory.CreateError(I18n.Workout.Get("workoutImportFaiiled"))
            .Show();
      }
    }
    
    private async Task<WorkoutData> ImportTrainingPeaksWorkout(int id)
    {
      CancellationTokenSource cts = new CancellationTokenSource();
      CancellationToken cancellationToken = cts.Token;
      
      screen.ShowLoadingIndicator(I18n.Workout.Get("trainingPeaksWorkoutImportInProgress"), cts.Cancel);

      WorkoutData workout = await trainingPeaksManager.ImportTrainingPeaksWorkoutById(id, cancellationToken);
      cts.Dispose();

      if (IsDestroyed)
        return null;

      screen.HideLoadingIndicator();
      
      if (workout is not null)
      {
        // Category 11 is marked expired and reloaded if shown, so the imported workout appears in
        // it.
        ForceLoadWorkoutsFromCategory(11);
      }
      else if (!cts.IsCancellationRequested)
      {
        WorkoutFlashMessageFactory.CreateError(I18n.Workout.Get("trainingPeaksWorkoutImportFailed"))
            .Show();
      }

      return workout;
    }

    private bool IsTrainingPeaksWorkoutOfDay(WorkoutData workout, out int trainingPeaksWorkoutId)
    {
      trainingPeaksWorkoutId = -1;
      if (trainingPeaksWorkoutsOfDay is null)
        return false;
      
      // The out id stays -1 when the list is not loaded or no entry's Workout is == to the given
      // workout.
      TrainingPeaksData trainingPeaksWorkout = trainingPeaksWorkoutsOfDay.FirstOrDefault(tp => tp.Workout == workout);
      if (trainingPeaksWorkout is null)
        return false;

      trainingPeaksWorkoutId = trainingPeaksWorkout.Id;
      return true;
    }

    private void LoadCategories(bool retry = false)
    {
      // An empty result with willLoad set means a fetch is pending, and the categories refresh
      // handler finishes the load and hides the loading indicator.
      cachedCategories = workoutManager.GetCategories(out bool willLoad);

      if (cachedCategories.Count == 0)
      {
        //No cache and loading -> Loading indicator
        if (willLoad)
        {
          if (!retry)
            screen.ShowLoadingIndicator(I18n.Workout.Get("loadingWorkouts"), screen.Close);
          else
            loadingCategories = true;
        }
        //No cache and not loading -> network issue
        else
        {
          OnLoadCategoriesFail();
          loadingCategories = false;
        }
      }
      //Not empty cache
      else
      {
        OnLoadCategoriesSuccess(cachedCategories);
        loadingCategories = false;
      }

      CheckActivityIndicator();
    }

    private void LoadRecommendedWorkouts()
    {
      // Load placeholders first 
      IReadOnlyList<WorkoutData> placeholders = CreateEmptyWorkoutList(BigPlaceholderCount);
      // The placeholders stay until UpdateRecommendedWorkouts can draw real data.
      screen.SetRecommendedWorkouts(placeholders);
      
      // This runs up to its first await and sets loadingWorkoutsOfDay, so the
      // UpdateRecommendedWorkouts call below waits unless the fetch has already finished.
      LoadTrainingPeaksWorkoutsOfDay();
      
      cachedRecommendedWorkouts = workoutManager.GetCategoryItems(13, out bool willLoad);
      // While fresh items are pending, this flag holds the row until the items refresh handler
      // clears it.
      loadingRecommendedWorkouts = willLoad;
      UpdateRecommendedWorkouts();
      CheckActivityIndicator();
    }

    private async Task<int> GetUserFtp()
    {
      int ftp = await userManager.GetEstimatedUserFtp();
      // Zero means no estimate, so the FTP stored on the user profile is used instead.
      if (ftp == 0)
        ftp = userManager.GetUser().Ftp;
      return ftp;
    }
    
    private async void LoadWorkoutsFromCategory(int categoryId)
    {
      // -1 selects the FTP tests list, built locally from userBaseFtp rather than fetched as a
      // category.
      if (categoryId == -1)
      {
        if (userBaseFtp == 0)
        {
          int placeholderCount = GetSmallPlaceholderCount();
          screen.SetWorkoutsFromCategory(CreateEmptyWorkoutList(placeholderCount), false);
          screen.ShowActivityIndicator();

          userBaseFtp = await GetUserFtp();

          if (IsDestroyed)
            return;
          
          screen.HideActivityIndicator();

          // The user may have switched categories while the FTP was being fetched; the FTP is
          // kept, but the other category's list is not overwritten.
          if (selectedCategoryId != categoryId)
          {
            CheckActivityIndicator();
            return;
          }
        }

        screen.SetWorkoutsFromCategory(WorkoutManager.GetFtpTests(userBaseFtp));
        loadingSelectedWorkouts = false;
      }
      else
      {
        cachedSelectedWorkouts = workoutManager.GetCategoryItems(categoryId, out bool willLoad);
        // The placeholders stay until the items refresh handler delivers this category.
        if (willLoad)
        {
          int placeholderCount = GetSmallPlaceholderCount();
          IReadOnlyList<WorkoutData> placeholders = CreateEmptyWorkoutList(placeholderCount);
          screen.SetWorkoutsFromCategory(placeholders);
          loadingSelectedWorkouts = true;
        }
        else
        {
          screen.SetWorkoutsFromCategory(cachedSelectedWorkouts, categoryId == 11, trainingPeaksConnected);
          loadingSelectedWorkouts = false;
        }
      }

      CheckActivityIndicator();
    }

    private void SetCategories(IReadOnlyList<CategoryData> categories, int selectedIndex)
    {
      // A copy, so inserting the FTP entry leaves the received list untouched.
      shownCategories = categories.ToList();
      // Insert at index 1 needs at least one received category, and every caller passes a
      // non-empty list.
      shownCategories.Insert(1, WorkoutManager.GetFtpTestsCategory());

      // selectedIndex counts positions in the shown list, after the insertion.
      selectedCategoryId = shownCategories[selectedIndex].Id;
      
      screen.SetCategories(shownCategories, selectedIndex);
    }

    private IReadOnlyList<WorkoutData> CreateEmptyWorkoutList(int count)
    {
      // Null entries are the placeholders that the screen draws while loading.
      List<WorkoutData> output = new List<WorkoutData>(count);
      for (int i = 0; i < count; i++)
        output.Add(null);

      return output;
    }
    
    private void OnLoadCategoriesSuccess(IReadOnlyList<CategoryData> categories)
    {
      // The first received category is selected, and then both rows are loaded.
      SetCategories(categories, 0);

      LoadRecommendedWorkouts();
      LoadWorkoutsFromCategory(selectedCategoryId);
    }

    private void OnLoadCategoriesFail()
    {
      screen.SetCategories(null, -1);
    }

    private int GetSmallPlaceholderCount()
    {
      // For example, 3 columns give 3 * 2 - 1 = 5 placeholders.
      return screen.GetCategorizedWorkoutsColumnCount() * 2 - 1;
    }

    private void ForceLoadWorkoutsFromCategory(int categoryId)
    {
      // Any category can be marked expired, but only the selected one reloads now; the others are
      // fetched when next selected.
      workoutManager.SetCategoryExpired(categoryId);

      if (selectedCategoryId == categoryId)
        LoadWorkoutsFromCategory(categoryId);
    }

    void IHandle<WorkoutsCategoryItemsRefreshedMessage>.Handle(WorkoutsCategoryItemsRefreshedMessage message)
    {
      if (IsDestroyed)
        return;

      // One message can update both the recommended row and the selected list, when category 13 is
      // also the selected category.
      if (message.CategoryId == 13)
      {
        if (message.Data is null)
        {
          // Null Data keeps non-empty cached items; an empty cached list becomes null, so the row
          // gets its no-data state.
          if (cachedRecommendedWorkouts.IsNullOrEmpty())
            cachedRecommendedWorkouts = null;
        }
        else
          cachedRecommendedWorkouts = message.Data;
        
        loadingRecommendedWorkouts = false;
        UpdateRecommendedWorkouts();
      }

      if (message.CategoryId == selectedCategoryId)
      {
        if (message.Data is null)
        {
          // With null Data and nothing cached, the list is set to null; otherwise the cached items
          // are redrawn.
          if (cachedSelectedWorkouts.IsNullOrEmpty())
            screen.SetWorkoutsFromCategory(null);
          else
            screen.SetWorkoutsFromCategory(cachedSelectedWorkouts, message.CategoryId == 11, trainingPeaksConnected);
        }
        else
        {
          cachedSelectedWorkouts = message.Data;
          screen.SetWorkoutsFromCategory(message.Data, message.CategoryId == 11, trainingPeaksConnected);
        }

        loadingSelectedWorkouts = false;
      }

      CheckActivityIndicator();
    }

    void IHandle<WorkoutCategoriesRefreshedMessage>.Handle(WorkoutCategoriesRefreshedMessage message)
    {
      if (IsDestroyed)
        return;

      // At -1 the refresh is handled as an initial load, which on success selects index 0 and
      // loads both rows.
      if (selectedCategoryId == -1)
      {
        if (message.Categories.IsNullOrEmpty())
        {
          if (cachedCategories.IsNullOrEmpty())
            OnLoadCategoriesFail();
          else
            OnLoadCategoriesSuccess(cachedCategories);
        }
        else
        {
          cachedCategories = message.Categories;

          OnLoadCategoriesSuccess(message.Categories);
        }
      }
      else if (!message.Categories.IsNullOrEmpty())
      {
        // Otherwise the current selection is kept by looking up its id in the new list.
        CategoryData selectedCategory = message.Categories.FirstOrDefault(cat => cat.Id == selectedCategoryId);

        if (selectedCategory is not null)
        {
          // For example, a category at received index 2 is shown at index 3, behind the FTP entry,
          // while index 0 stays 0.
          int selectedIndex = message.Categories.IndexOf(selectedCategory);
          // The FTP tests category is inserted at index 1 of the shown categories
          if (selectedIndex >= 1)
            selectedIndex++;
          SetCategories(message.Categories, selectedIndex);
        }
        else
        {
          // The selected category is gone, so the first one is selected and its workouts are
          // loaded.
          SetCategories(message.Categories, 0);
          SelectCategory(0);
        }
      }

      loadingCategories = false;

      // Closes the loading overlay that the first LoadCategories may have shown.
      screen.HideLoadingIndicator();
      CheckActivityIndicator();
    }

    private void CheckActivityIndicator()
    {
      if (loadingCategories || loadingRecommendedWorkouts || loadingSelectedWorkouts || loadingWorkoutsOfDay)
        screen.ShowActivityIndicator();
      else
        screen.HideActivityIndicator();
    }
  }
}
