/*
 * Draws the top of the route picker: a localised title and description, a close button and a
 * rounded search box. It exposes user actions through public delegates that the owner assigns.
 * Clicks, text edits and Enter presses in the search field are forwarded through those delegates.
 * The layout is fixed in pixels and hangs from a 160 left inset.
 */
using PeldaRia.UI;
using Sydenor.UI.Factories;
using Sydenor.UI.Workout.Common;
using System;
using UnityEngine;
using UnityEngine.Events;

namespace Sydenor.UI.Workout.SelectRoute.Routes
{
public class RoutesFilterHeader : UIView
{
    /// <summary>
    /// Left margin for the title, description and search box; the close button is centred at half
    /// of it, 80.
    /// </summary>
    private const float SideInset = 160;

    private const string IconClosePath = "Images/Workouts/Icons/icon-close";

    private UIIconButton closeButton;
    private UILabel titleLabel;
    private UILabel descriptionLabel;
    private UIInputField searchInput;
    private UIView searchInputBackground;

    /// <summary>
    /// The owner assigns these delegates; the search delegates are called directly, so they must be
    /// set before the input raises events.
    /// </summary>
    public Action CloseButtonClicked;
    public Action<string> SearchTextChanged;
    public Action<bool> SearchEnterPressed;

    protected override void Initialize()
    {
        base.Initialize();

        titleLabel = LabelFactory.Create(
            transform,
            80,
            Fonts.Workouts.BarlowCondensed600);
        titleLabel.name = nameof(titleLabel);
        titleLabel.Text = I18n.Workout.Get("selectRouteLabel").ToUpper();
        titleLabel.Color = Colors.Workouts.White;

        descriptionLabel = LabelFactory.Create(
            transform,
            I18n.Workout.Get("selectRouteDescription"),
            18,
            Fonts.Workouts.Roboto400);
        descriptionLabel.name = nameof(descriptionLabel);
        descriptionLabel.Alignment = TextAnchor.UpperLeft;
        descriptionLabel.Color = Colors.Workouts.Light;

        closeButton = ButtonFactory.CreateIconButton(
            transform,
            Resources.Load<Sprite>(IconClosePath));
        closeButton.name = nameof(closeButton);
        closeButton.OnClick.AddListener(() =>
        {
            CloseButtonClicked?.Invoke();
        });

        searchInputBackground = Create<UIView>(transform);
        searchInputBackground.name = nameof(searchInputBackground);
        searchInputBackground.BackgroundColor = Colors.Workouts.Surface;
        searchInputBackground.SetCornerRadius(16);

        searchInput = InputFieldFactory.Workouts.Create(searchInputBackground.transform);
        searchInput.name = nameof(searchInput);
        // Long queries wrap inside the box, and any lines beyond its height are cut off.
        searchInput.Label.VerticalOverflow = VerticalWrapMode.Truncate;
        searchInput.Label.HorizontalOverflow = HorizontalWrapMode.Wrap;
        searchInput.PlaceholderText = I18n.Workout.Get("searchPlaceholder");
        searchInput.SetCornerRadius(8);
        searchInput.OnValueChanged.AddListener((string s) =>
        {
            SearchTextChanged(s);
        });
        searchInput.OnEnterPressed.AddListener((bool b) =>
        {
            SearchEnterPressed(b);
        });
    }

    protected override void LayoutChildren()
    {
        base.LayoutChildren();

        titleLabel.TrimSize();
        // The title sits 160 from the left and 80 from the top; the description is wrapped at 800
        // and placed 48 below the title.
        titleLabel.Layout(0, 0, 0, 0, SideInset, 80, 0, 0);

        descriptionLabel.TrimSize(800);
        descriptionLabel.Layout(0, 0, 0, 0, SideInset, titleLabel.Bottom + 48, 0, 0);

        closeButton.CenterX = 80;
        closeButton.CenterY = titleLabel.CenterY;

        // The background spans the width minus 320, which is both 160 side insets, and sits 48
        // below the description. The input is inset 32 on every side, e.g. a width of 1920 gives a
        // 1600x120 box holding a 1536x56 field.
        searchInputBackground.Size = new Vector2(Width - 320, 120);
        searchInputBackground.Position = new Vector2(
            descriptionLabel.Left,
            descriptionLabel.Bottom + 48);
        searchInput.Size = new Vector2(
            searchInputBackground.Width - 64,
            searchInputBackground.Height - 64);
        searchInput.Position = new Vector2(32, 32);
    }
}
}
