/*
 * Collects per-screen interaction data and reports it as a Unity Analytics custom event.
 * Subclasses record into the shared recordItems dictionary through three helpers: a click counter,
 * a length-capped space-joined string, and set-or-replace. Send takes the subclass's parameters,
 * adds the whole seconds since the object was created, posts them under the subclass's screen
 * name, and clears the recorded items. The creation time is never reset, so a later Send still
 * measures time from construction.
 */
using System;
using System.Collections.Generic;
using PeldaRia.Utils.Clocks;
using Sydenor.Backend.User.Settings;
using Sydenor.UI.Training.Drafting;
using UnityEngine;

namespace Sydenor.Backend.Analytics {
    public abstract class ScreenAnalytics {
        protected abstract string GetScreenName();
        /// <summary>
        /// Every subclass here returns recordItems itself, so Send adds "time" into that same
        /// dictionary.
        /// </summary>
        protected abstract Dictionary<string, object> GetParameters();
        /// <summary>
        /// Counters hold boxed ints, AddToString keys hold strings, and AddOrOverwrite keys hold
        /// any object. The helpers cast by key, so a key must stay with one helper or the cast
        /// throws.
        /// </summary>
        protected Dictionary<string, object> recordItems = new Dictionary<string, object>();
        
        /// <summary>
        /// Read from Clock.Now at construction; the time parameter is measured from here, not from
        /// the first recorded item.
        /// </summary>
        private readonly TimeSpan createTime;
        
        
        public ScreenAnalytics() {
            createTime = Clock.Now;
        }

        public virtual void Send() {
            var param = GetParameters();
            // The int cast truncates, so 95.8 s since construction sends 95. Add throws if a
            // "time" key was already recorded.
            param.Add("time", (int) (Clock.Now - createTime).TotalSeconds);          
            UnityEngine.Analytics.Analytics.CustomEvent(GetScreenName(), param);
            recordItems.Clear();
        }

        protected void ClickCounter(string key) {
            if (!recordItems.ContainsKey(key)) {
                recordItems.Add(key, 0);
            }
            // A new key starts at 0 and is then incremented, so three calls send 3.
            recordItems[key] = (int) recordItems[key] + 1;
        }

        protected void AddToString(string key, string data) {
            if (!recordItems.ContainsKey(key)) {
                recordItems.Add(key, data);
            } else {
                var param = (string) recordItems[key] + " " + data;
                // The first value is stored at any length, but later appends are kept only while
                // the joined text stays within 50 characters. For example, a 45-character value
                // plus " abcde" makes 51, so that append is dropped silently and the value stays
                // at 45 characters.
                if (param.Length <= 50) {
                    recordItems[key] = param;
                }
            }
        }

        /// <summary>
        /// Same effect as an indexer assignment: the last value wins.
        /// </summary>
        protected void AddOrOverwrite(string key, object data) {
            if (!recordItems.ContainsKey(key)) {
                recordItems.Add(key, data);
            } else {
                recordItems[key] = data;
            }
        }
    }

    /// <summary>
    /// Keeps the latest value of each settings control under fixed keys and reports them as
    /// SettingsScreen; enum values are stored as enum objects.
    /// </summary>
    public class SettingsScreenAnalytics : ScreenAnalytics {
        protected override Dictionary<string, object> GetParameters() {
            return recordItems;
        }

        public void UpdatePowerUnit(PowerUnit powerUnit) {
            AddOrOverwrite("PowerUnit", powerUnit);
        }

        public void UpdateAutoPause(bool enabled) {
            AddOrOverwrite("AutoPause", enabled);
        }

        public void UpdateRiderCameraDistance(RiderCameraDistance distance) {
            AddOrOverwrite("RiderCameraDistance", distance);
        }

        public void UpdateVideoQuality(int index) {
            AddOrOverwrite("VideoQuality", index);
        }

        public void ChangeLanguageDialog(int index) {
            AddOrOverwrite("ChangeLanguageDialog", index);
        }

        public void ChangeLanguage(int index) {
            AddOrOverwrite("ChangeLanguage", index);
        }

        public void UpdateDraftingUnit(DraftingDisplayUnit displayUnit) {
            AddOrOverwrite("DraftingUnit", displayUnit);
        }
        
        public void UpdateGraphicsQuality(int quality) {
            AddOrOverwrite("GraphicsQuality", quality);
        }

        public void UpdateUIScale(int index) {
            AddOrOverwrite("UIScale", index);
        }

        public void UpdateRealityLevel(int level) {
            AddOrOverwrite("RealityLevel", level);
        }
        
        protected override string GetScreenName() {
            return "SettingsScreen";
        }

        public void UpdateSounds(bool enabled) {
            AddOrOverwrite("SoundsEnabled", enabled);
        }

        public void UpdateAllowPanorama(bool enabled) {
            AddOrOverwrite("AllowPanorama", enabled);
        }

        public void UpdateShowDetailAltitudeChart(bool enabled) {
            AddOrOverwrite("DetailAltitudeChart", enabled);
        }

        public void UpdateShowNearbyRiders(bool enabled) {
            AddOrOverwrite("NearbyRidersList", enabled);
        }

        public void UpdateShowSplitInfo(bool enabled) {
            AddOrOverwrite("SplitInfo", enabled);
        }
    }

    /// <summary>
    /// Reports under the screen name given to the constructor, mixing counted actions with
    /// last-value flags.
    /// </summary>
    public class TrainingScreenAnalytics : ScreenAnalytics {
        private string screenName;
        /// <summary>
        /// MinValue makes the first PinDistanceChange always count.
        /// </summary>
        private DateTime pinChangeTime = DateTime.MinValue;

        public TrainingScreenAnalytics(string screenName) {
            this.screenName = screenName;
        }
        
        public void Video(VideoUseType vtype) {
            AddOrOverwrite("Video", vtype);
        }

        public void AR(bool ar) {
            AddOrOverwrite("AR", ar);
        }

        public void ViewChangeClick() {
            ClickCounter("ViewChangeClick");
        }

        public void VirtualPartners(int count) {
            AddOrOverwrite("VirtualPartners", count);
        }

        public void AutoPause() {
            ClickCounter("AutoPause");
        }

        public void AutoStop(bool stop) {
            AddOrOverwrite("AutoStop", stop);
        }

        public void WarmUp(bool warmUp) {
            AddOrOverwrite("WarmUp", warmUp);
        }

        public void CoolDown(bool coolDown) {
            AddOrOverwrite("CoolDown", coolDown);
        }

        public void Race(bool race) {
            AddOrOverwrite("Race", race);
        }

        public void Lap() {
            ClickCounter("Lap");
        }

        public void PinDistanceChange() {
            // A change within 2 seconds of the last counted one is ignored and does not restart
            // the window. A drag sending changes every 0.5 s therefore counts at 0 s, 2 s, 4 s and
            // so on.
            if ((DateTime.UtcNow - pinChangeTime).TotalSeconds < 2) {
                return;
            }
            pinChangeTime = DateTime.UtcNow;
            ClickCounter("PinDistanceChange");
        }

        protected override Dictionary<string, object> GetParameters() {
            return recordItems;
        }

        protected override string GetScreenName() {
            return screenName;
        }
    }

    /// <summary>
    /// Counts edits per profile field and keeps the latest colors, jersey and bike type, reported
    /// as UserProfileScreen.
    /// </summary>
    public class UserProfileScreenAnalytics : ScreenAnalytics {
        protected override Dictionary<string, object> GetParameters() {
            return recordItems;
        }

        protected override string GetScreenName() {
            return "UserProfileScreen";
        }

        public void WeightEdits() {
            ClickCounter("WeightEdits");
        }
        
        public void HeightEdits() {
            ClickCounter("HeightEdits");
        }

        public void FtpEdits() {
            ClickCounter("FtpEdits");
        }

        public void GenderEdits() {
            ClickCounter("GenderEdits");
        }

        public void SkinColorEdits() {
            ClickCounter("SkinColorEdits");
        }

        /// <summary>
        /// The Color struct is stored boxed and passed to the event as is.
        /// </summary>
        public void SkinColor(Color data) {
            AddOrOverwrite("SkinColor", data);
        }

        public void DressColorEdits() {
            ClickCounter("DressColorEdits");
        }

        public void DressColor(Color data) {
            AddOrOverwrite("DressColor", data);
        }

        public void JerseyEdits() {
            ClickCounter("JerseyEdits");
        }

        public void Jersey(string data) {
            AddOrOverwrite("Jersey", data);
        }

        public void BikeTypeEdits() {
            ClickCounter("BikeTypeEdits");
        }

        public void BikeType(string data) {
            AddOrOverwrite("BikeType", data);
        }
        
    }
}
