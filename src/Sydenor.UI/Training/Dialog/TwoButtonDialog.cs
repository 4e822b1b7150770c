/*
 * Base for dialogs with a title and up to two buttons supplied by subclasses; either factory may
 * return null. When a button is clicked and its screen is on top, the dialog is destroyed and then
 * that button's own action runs. On Start the main button is selected if the dialog is on top.
 * Layout centers a single button below the title or places two buttons side by side.
 */
using System;
using Caliburn.Micro;
using Sydenor.Backend.Device;
using PeldaRia.UI;
using Sydenor.UI;
using Sydenor.UI.Factories;
using UnityEngine;

namespace Sydenor.UI.Training.Dialog
{
    public abstract class TwoButtonDialog : BaseDialog
    {
        private const int titleHeight = 36;
        
        protected UILabel dialogTitleLabel;
        public UIButton RightButton;
        
        public Action RightButtonClickAction { get; set; }

        protected override void Initialize()
        {
            base.Initialize();

            // The title spans the full dialog width, which base.Initialize has already set from
            // GetDialogSize.
            dialogTitleLabel = LabelFactory.Create(transform, GetDialogTitle());
            dialogTitleLabel.name = "dialogTitleLabel";
            dialogTitleLabel.Color = Colors.White;
            dialogTitleLabel.Size = new Vector2(Width, titleHeight);

            MainButton = CreateMainButton(transform);
            if (MainButton != null)
            {
                MainButton.name = "MainButton";
                MainButton.OnClick.AddListener(() =>
                    {
                        // Clicks are ignored while another screen covers this one.
                        if (!IsOnTop())
                        {
                            return;
                        }
                        Hide();
                        MainButtonClickAction?.Invoke();
                        return;
                    }
                );   
            }

            RightButton = CreateRightButton(transform);
            if (RightButton != null)
            {
                RightButton.name = "RightButton";
                RightButton.OnClick.AddListener(() =>
                    {
                        if (!IsOnTop())
                        {
                            return;
                        }
                        Hide();
                        RightButtonClickAction?.Invoke();
                        return;
                    }
                );   
            }
        }
        
        protected override void Start()
        {
            base.Start();

            // Selecting through the Unity button makes it the current selection, so keyboard or
            // controller confirmation reaches it first.
            if (IsOnTop() && MainButton != null)
            {
                MainButton.ButtonComponent.Select();
            }
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            dialogTitleLabel.Layout(0.5f, 0, 0.5f, 0, 0, 0, 0, 0);

            // A single button, whichever one exists, is centered under the 36 high title.
            if (RightButton == null && MainButton != null)
            {
                MainButton.Layout(0.5f, 0, 0.5f, 0, 0, titleHeight, 0, 0);
            }
            
            if (MainButton == null && RightButton != null)
            {
                RightButton.Layout(0.5f, 0, 0.5f, 0, 0, titleHeight, 0, 0);
            }

            if (MainButton != null && RightButton != null)
            {
                MainButton.Layout(0.5f, 0, 1, 0, 0, titleHeight, 10, 0);
                RightButton.Layout(0.5f, 0, 0, 0, 10, titleHeight, 0, 0);
            }
        }
        
        protected abstract UIButton CreateRightButton(Transform parent);

        protected abstract string GetDialogTitle();
    }
}
