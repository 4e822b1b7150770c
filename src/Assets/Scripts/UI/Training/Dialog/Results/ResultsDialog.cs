/*
 * Dialog listing split results: a title bar, a vertical list of ResultView rows, a "my result"
 * header, and a row for the user pinned to the bottom. SetResults reuses rows by index, creates
 * rows as needed, destroys surplus ones, and then marks the layout dirty. LayoutChildren sizes the
 * list at 44 per child and sets the dialog height to fit all four parts. The controller is added
 * in Awake.
 */
using System.Collections.Generic;
using Sydenor.Backend.Route.Detail;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using PeldaRia.UI.Controller;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Training.Dialog.Results
{
	public class ResultsDialog : Sydenor.UI.Dialog.BaseDialog
	{
		private const int DialogHeight = 115;

		private UIView titleView;
		private UILabel titleLabel;

		private UIRect resultsView;

		private readonly List<ResultView> resultViews = new List<ResultView>();

		private UIView myResultView;
		private UILabel myResultLabel;
		private ResultView userResultView;

		public ResultsDialogController Controller { get; private set; }

		protected override void Awake()
		{
			base.Awake();

			Controller = AddComponent<ResultsDialogController>();
		}

		protected override void Initialize()
		{
			base.Initialize();

			BackgroundColor = Colors.Black25;

			titleView = UIRect.Create<UIView>(transform);
			titleView.name = "titleView";
			titleView.Size = new Vector2(368, 35);
			titleView.BackgroundColor = Colors.Black;

			titleLabel = LabelFactory.Create(titleView.transform, 16, Fonts.WorkSansBlack);
			titleLabel.name = "titleLabel";
			titleLabel.Size = new Vector2(368, 35);
			titleLabel.Color = Colors.White;
			titleLabel.Text = I18n.Training.Get("resultsResultsDialogTitleLabel");

			resultsView = UIRect.Create<UIRect>(transform);
			resultsView.Width = 368;
			// The VerticalLayoutGroup stacks the rows in their creation order under resultsView.
			resultsView.AddComponent<VerticalLayoutGroup>();

			myResultView = UIRect.Create<UIView>(transform);
			myResultView.name = "myResultView";
			myResultView.Size = new Vector2(368, 35);
			myResultView.BackgroundColor = Colors.Black;

			myResultLabel = LabelFactory.Create(myResultView.transform, 16, Fonts.WorkSansBlack);
			myResultLabel.name = "myResultLabel";
			myResultLabel.Size = new Vector2(368, 35);
			myResultLabel.Color = Colors.White;
			myResultLabel.Text = I18n.Training.Get("resultsResultsDialogMyResultLabel");

			userResultView = UIRect.Create<ResultView>(transform);

			// Clips children to the dialog's bounds.
			MaskChildren = true;
		}

		protected override UIButton CreateMainButton(Transform parent)
		{
			// The dialog has no main button.
			return null;
		}

		protected override Vector2 GetDialogSize()
		{
			// This is the initial size. LayoutChildren later sets Height from the contents.
			return new Vector2(368, DialogHeight);
		}

		/// <summary>
		/// Needs at least one result, because the user's gap is measured against results[0]. The
		/// controller always appends the user, so its lists are never empty.
		/// </summary>
		public void SetResults(List<UserSplitResultData> results, UserSplitResultData userResult, Color userColor)
		{
			for (var i = 0; i < results.Count; i++)
			{
				UpdateResultView(results, userResult, userColor, i);
			}

			DestroyUnusedViews(results.Count);

			// The user row always has a blue background and shows the user's own Position, which
			// can rank beyond the rows listed above.
			userResultView.Set(Colors.Blue, userResult.Position, userColor, userResult.UserAvatarUrl, userResult.NameLong, userResult.Time.TotalSeconds, (userResult.Time - results[0].Time).TotalSeconds);
			NeedsLayoutChildren = true;
		}

		protected override void LayoutChildren()
		{
			base.LayoutChildren();

			// Assumes every row is 44 tall, matching ResultView's height.
			resultsView.Height = resultsView.transform.childCount * 44;
			// With three rows: 35 + 132 + 35 + 44 = 246.
			Height = titleView.Height + resultsView.Height + myResultView.Height + userResultView.Height;

			titleView.Layout(0.5f, 0, 0.5f, 0, 0, 0, 0, 0);
			titleLabel.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 0, 0);

			resultsView.Layout(0.5f, 0, 0.5f, 0, 0, titleView.Height, 0, 0);

			myResultView.Layout(0.5f, 0, 0.5f, 0, 0, titleView.Height + resultsView.Height, 0, 0);
			myResultLabel.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 0, 0);

			// Anchors the user row to the dialog's bottom edge.
			userResultView.Layout(0.5f, 1, 0.5f, 1, 0, 0, 0, 0);
		}

		private void UpdateResultView(IReadOnlyList<UserSplitResultData> results, UserSplitResultData userResult, Color userColor, int index)
		{
			var view = GetResultsView(index);
			var result = results[index];
			var resultIsUsers = result == userResult;
			// The user's row is blue. Other rows alternate between Black25 and Black50 by index.
			var bgColor = result == userResult ? Colors.Blue : index % 2 == 0 ? Colors.Black25 : Colors.Black50;
			// Rider colors cycle by index, so the sixth entry would reuse the first color.
			var usedColor = resultIsUsers ? userColor : Colors.RiderColors[index % Colors.RiderColors.Length];
			var time = result.Time.TotalSeconds;
			var diff = time - results[0].Time.TotalSeconds;

			// The shown position is index + 1, not the result's own Position field.
			view.Set(bgColor, index + 1, usedColor, result.UserAvatarUrl, result.NameLong, time, diff);
		}

		private ResultView GetResultsView(int index)
		{
			if (index < resultViews.Count)
			{
				return resultViews[index];
			}

			var view = UIRect.Create<ResultView>(resultsView.transform);

			resultViews.Add(view);

			return view;
		}

		private void DestroyUnusedViews(int usedCount)
		{
			// Removes from the end so the indices of kept views do not shift.
			while (resultViews.Count > usedCount)
			{
				var index = resultViews.Count - 1;

				Destroy(resultViews[index].gameObject);

				resultViews.RemoveAt(index);
			}
		}
	}
}
