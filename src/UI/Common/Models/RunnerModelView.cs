/*
 * Makes the model view show a runner: the female prefab for UserGender.Female, the male prefab for
 * any other gender, and no added parts.
 */
using PeldaRia.AR;
using Sydenor.Backend.User;
using UnityEngine;

namespace Sydenor.UI.Common.Models
{
    /// <summary>
    /// Model view of a runner.
    /// </summary>
    public abstract class RunnerModelView : BaseModelView
    {
        protected override GameObject GetCharacterPrefab(UserGender gender)
        {
            return gender == UserGender.Female ? ARModelLoader.GetRunnerFemaleTrainingPrefab() : ARModelLoader.GetRunnerMaleTrainingPrefab();
        }
    }
}
