/*
 * Runs the settings page for schedule plans: a collection view lists the plans, and an editor
 * panel shows the selected plan and writes every change straight back to ApplicationSettings.
 * ViewDidLoad wires the page in a fixed order: day-box layers, weekday buttons, popups, texts,
 * collection view, DataSource, the add/remove control, a disabled editor, stored plans, and last
 * the save handlers. SchedulerSelected fills the editor and SchedulerDeselected closes it.
 * SelectedScheduler is the shared state that every save path checks first. A stored plan is always
 * found again by PlanId. Each weekday's on/off state lives only in its box layer's background
 * color, compared with highlightDayColor.
 */
using System;
using System.Linq;
using Foundation;
using AppKit;
using CoreGraphics;
using VD.Core.Enums;
using VD.Core.Localization;
using VD.Core.Models;
using VD.Core.Settings;
using VD.Mac.CollectionViews.SchedulerPlans;
using TelmeLin;
using TelmeLin.Common;

namespace VD.Mac
{
    [Register("SettingsSchedulerController")]
    public class SettingsSchedulerController : NSViewController
    {
        #region Private Vars
        /// <summary>
        /// Set in ViewDidAppear from the window's controller. The close and back actions use it, so
        /// they depend on the view having appeared.
        /// </summary>
        private VDSettingsWindow myWindow;

        /// <summary>
        /// SelectedScheduler is the model in the editor, or null when nothing is open. Every save
        /// handler and SaveDayOfWeek does nothing while it is null. PreviouslySelectedScheduler
        /// receives the old value whenever the selection moves or is cleared.
        /// </summary>
        private SchedulerModel SelectedScheduler, PreviouslySelectedScheduler;

        /// <summary>
        /// The settings singleton; every edit here changes one of its SchedulePlans entries and
        /// then calls Save.
        /// </summary>
        private ApplicationSettings settings = ApplicationSettings.Instance;

        /// <summary>
        /// Fill color of a selected day box. IsWeekdaySelected compares layer colors against this
        /// instance, so changing it changes which boxes count as on.
        /// </summary>
        private CGColor highlightDayColor = new CGColor(0.12156862745098039f, 0.4627450980392157f, 0.9803921568627451f);
        #endregion

        // Called when created from unmanaged code
        public SettingsSchedulerController (IntPtr handle) : base(handle)
        {
        }

        #region Public Properties 
        /// <summary>
        /// Created in ViewDidLoad over schedulesList. Data holds one SchedulerModel per stored
        /// plan, added by LoadSettings and AddSchedulePlan and removed by RemoveSchedulePlan.
        /// </summary>
        public SchedulerDataSource DataSource { get; private set; }

        /// <summary>
        /// Passed to Helper.ShowPlusFeaturesRequired when adding a plan is not available. It is
        /// assigned from outside this class.
        /// </summary>
        public NSStoryboard MainStoryBoard { get; set; }
        #endregion

        #region Public Events
        /// <summary>
        /// Acts only when the given model is the one currently in the editor; any other model is
        /// ignored. An empty name is replaced by a default before it is written to the plan with
        /// the same PlanId and saved. Selection is cleared and editing turned off even when no
        /// stored plan matches.
        /// </summary>
        public void SchedulerDeselected(SchedulerModel scheduler)
        {
            if (scheduler == SelectedScheduler)
            {
                if (string.IsNullOrEmpty(scheduler.SchedulerName))
                {
                    scheduler.SchedulerName = "New Scheduler Plan";
                }

                // Plans are matched by PlanId rather than by reference, so the entry in settings
                // is updated even if the model holds its own plan object.
                var planToUpdate = settings.SchedulePlans.FirstOrDefault(p => p.PlanId == scheduler.OriginalSchedulerPlan.PlanId);

                if (planToUpdate != null)
                {
                    planToUpdate.Name = scheduler.SchedulerName;
                    settings.Save();
                }
                PreviouslySelectedScheduler = SelectedScheduler;
                SelectedScheduler = null;

                ToggleEditing(false);
            }
        }

        /// <summary>
        /// Copies each field of the model's plan into the editor controls. Only after that does it
        /// move SelectedScheduler to the new model and enable editing, so the previous model stays
        /// current while the controls are being filled.
        /// </summary>
        public void SchedulerSelected(SchedulerModel scheduler)
        {
            txtPlanName.StringValue = scheduler.SchedulerName;

            // Popup items carry the enum's integer as a string (see LoadCombos), so each is parsed
            // with Convert.ToInt16 and compared with the plan's Type. If nothing matches, the
            // popup keeps its previous selection.
            var cmbPlanItem = cmbPlanType.Items().FirstOrDefault(i => Convert.ToInt16(i.RepresentedObject.ToString()) == (int)scheduler.OriginalSchedulerPlan.Type);

            if (cmbPlanItem != null)
                cmbPlanType.SelectItem(cmbPlanItem);

            // A null start time leaves the picker showing whatever the previous plan set. A value
            // such as 02:00:00 is put on today's date as 02:00 local time; only the time of day
            // matters for the picker.
            if (scheduler.OriginalSchedulerPlan.SchedulerTimeFrom != null)
            {
                var timeFrom = (TimeSpan)scheduler.OriginalSchedulerPlan.SchedulerTimeFrom;

                var tFrom = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, timeFrom.Hours, timeFrom.Minutes, timeFrom.Seconds);

                // Marking the value as local makes the NSDate conversion read it as wall-clock
                // time on this machine.
                tFrom = DateTime.SpecifyKind(tFrom, DateTimeKind.Local);

                this.timeFrom.DateValue = (NSDate)tFrom;
            }

            // Same as the start time: a null end time leaves the picker unchanged, and a set value
            // is shown as today's date at that local time.
            if (scheduler.OriginalSchedulerPlan.SchedulerTimeTo != null)
            {
                var timeTo = (TimeSpan)scheduler.OriginalSchedulerPlan.SchedulerTimeTo;

                var tTo = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, timeTo.Hours, timeTo.Minutes, timeTo.Seconds);

                tTo = DateTime.SpecifyKind(tTo, DateTimeKind.Local);

                this.timeTo.DateValue = (NSDate)tTo;
            }

            // The idle checkbox and the delay popup are both filled from the plan.
            chkIdle.State = scheduler.OriginalSchedulerPlan.ConversionWhenPCIdle ? NSCellStateValue.On : NSCellStateValue.Off;

            // The delay popup is matched in the same way as the type popup, by parsing each item's
            // represented string and comparing it with ActivationDelay.
            var idleItem = cmbIdle.Items().FirstOrDefault(i => Convert.ToInt16(i.RepresentedObject.ToString()) == (int)scheduler.OriginalSchedulerPlan.ActivationDelay);

            if (idleItem != null)
                cmbIdle.SelectItem(idleItem);

            cmbIdle.Enabled = scheduler.OriginalSchedulerPlan.ConversionWhenPCIdle;

            chkPower.State = scheduler.OriginalSchedulerPlan.ACPowerOnly ? NSCellStateValue.On : NSCellStateValue.Off;

            chkEnable.State = scheduler.OriginalSchedulerPlan.Enabled ? NSCellStateValue.On : NSCellStateValue.Off;

            // ActiveDays is indexed with Sunday at 0 through Saturday at 6, the same indices the
            // weekday button handlers pass to SaveDayOfWeek. The array needs at least seven
            // entries.
            SetDayOfWeek(lblSunday, boxSunday, scheduler.OriginalSchedulerPlan.ActiveDays[0]);
            SetDayOfWeek(lblMonday, boxMonday, scheduler.OriginalSchedulerPlan.ActiveDays[1]);
            SetDayOfWeek(lblTuesday, boxTuesday, scheduler.OriginalSchedulerPlan.ActiveDays[2]);
            SetDayOfWeek(lblWednesday, boxWednesday, scheduler.OriginalSchedulerPlan.ActiveDays[3]);
            SetDayOfWeek(lblThursday, boxThursday, scheduler.OriginalSchedulerPlan.ActiveDays[4]);
            SetDayOfWeek(lblFriday, boxFriday, scheduler.OriginalSchedulerPlan.ActiveDays[5]);
            SetDayOfWeek(lblSaturday, boxSaturday, scheduler.OriginalSchedulerPlan.ActiveDays[6]);

            // PreviouslySelectedScheduler changes only when a model was already open. Selecting
            // from an empty editor leaves it as it was.
            if (SelectedScheduler != null)
            {
                PreviouslySelectedScheduler = SelectedScheduler;
            }

            SelectedScheduler = scheduler;

            ToggleEditing(true);
        }
        #endregion

        #region Private
        /// <summary>
        /// Attaches one handler per editor control. Each handler returns when no plan is selected,
        /// finds the stored plan by PlanId, writes a single field and saves. Because these are +=
        /// subscriptions, calling this more than once would run and save every change several
        /// times; ViewDidLoad calls it once, last.
        /// </summary>
        private void SetSaveActions()
        {
            // The name is saved on every text change, not on commit, and the model's SchedulerName
            // is kept equal to the plan's Name.
            txtPlanName.TextChanged += (sender, e) =>
            {
                if (SelectedScheduler == null)
                {
                    return;
                }

                SelectedScheduler.SchedulerName = txtPlanName.StringValue;

                var planToUpdate = settings.SchedulePlans.FirstOrDefault(p => p.PlanId == SelectedScheduler.OriginalSchedulerPlan.PlanId);

                if (planToUpdate != null)
                {
                    planToUpdate.Name = txtPlanName.StringValue;
                    settings.Save();
                }
            };

            cmbPlanType.Activated += (sender, e) =>
            {
                if (SelectedScheduler == null)
                {
                    return;
                }

                var planToUpdate = settings.SchedulePlans.FirstOrDefault(p => p.PlanId == SelectedScheduler.OriginalSchedulerPlan.PlanId);

                if (planToUpdate != null)
                {
                    // The selected item's represented string is parsed back to the integer that
                    // LoadCombos stored and cast to ShedulerType.
                    planToUpdate.Type = (ShedulerType)Convert.ToInt16(cmbPlanType.SelectedItem.RepresentedObject.ToString());
                    settings.Save();
                }
            };

            timeFrom.Activated += (sender, e) =>
            {
                if (SelectedScheduler == null)
                {
                    return;
                }

                var planToUpdate = settings.SchedulePlans.FirstOrDefault(p => p.PlanId == SelectedScheduler.OriginalSchedulerPlan.PlanId);

                if (planToUpdate != null)
                {
                    // Only hour and minute are read in the current calendar; seconds are set to 0.
                    // For example, a picker showing 14:35 stores today's date at 14:35:00 as
                    // SchedulerStartTime.
                    var cal = NSCalendar.CurrentCalendar;
                    var unitFlags = NSCalendarUnit.Hour | NSCalendarUnit.Minute;

                    var components = cal.Components(unitFlags, this.timeFrom.DateValue);

                    var updateTime = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, (int)components.Hour, (int)components.Minute, 0);

                    planToUpdate.SchedulerStartTime = updateTime;

                    settings.Save();
                }
            };

            // Mirrors the start-time handler, writing SchedulerEndTime from the hour and minute of
            // timeTo.
            timeTo.Activated += (sender, e) =>
            {
                if (SelectedScheduler == null)
                {
                    return;
                }

                var planToUpdate = settings.SchedulePlans.FirstOrDefault(p => p.PlanId == SelectedScheduler.OriginalSchedulerPlan.PlanId);

                if (planToUpdate != null)
                {
                    var cal = NSCalendar.CurrentCalendar;
                    var unitFlags = NSCalendarUnit.Hour | NSCalendarUnit.Minute;

                    var components = cal.Components(unitFlags, this.timeTo.DateValue);

                    var updateTime = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, (int)components.Hour, (int)components.Minute, 0);

                    planToUpdate.SchedulerEndTime = updateTime;

                    settings.Save();
                }
            };

            chkIdle.Activated += (sender, e) =>
            {
                if (SelectedScheduler == null)
                {
                    return;
                }

                var planToUpdate = settings.SchedulePlans.FirstOrDefault(p => p.PlanId == SelectedScheduler.OriginalSchedulerPlan.PlanId);

                if (planToUpdate != null)
                {
                    // The checkbox state is written as a plain bool: On is true, and any other
                    // state is false.
                    planToUpdate.ConversionWhenPCIdle = chkIdle.State == NSCellStateValue.On;
                    settings.Save();
                }
            };

            cmbIdle.Activated += (sender, e) =>
            {
                if (SelectedScheduler == null)
                {
                    return;
                }

                var planToUpdate = settings.SchedulePlans.FirstOrDefault(p => p.PlanId == SelectedScheduler.OriginalSchedulerPlan.PlanId);

                if (planToUpdate != null)
                {
                    // The delay is rebuilt from the selected item's represented string, as with
                    // the plan type.
                    planToUpdate.ActivationDelay = (ShedulerActivationDelay)Convert.ToInt16(cmbIdle.SelectedItem.RepresentedObject.ToString());
                    settings.Save();
                }
            };

            chkPower.Activated += (sender, e) =>
            {
                if (SelectedScheduler == null)
                {
                    return;
                }

                var planToUpdate = settings.SchedulePlans.FirstOrDefault(p => p.PlanId == SelectedScheduler.OriginalSchedulerPlan.PlanId);

                if (planToUpdate != null)
                {
                    // Stores whether the plan runs on AC power only; any state other than On saves
                    // false.
                    planToUpdate.ACPowerOnly = chkPower.State == NSCellStateValue.On;
                    settings.Save();
                }
            };

            chkEnable.Activated += (sender, e) =>
            {
                if (SelectedScheduler == null)
                {
                    return;
                }

                // The model's SchedulerEnabled is updated together with the stored plan, so the
                // list model and settings agree.
                SelectedScheduler.SchedulerEnabled = chkEnable.State == NSCellStateValue.On;

                var planToUpdate = settings.SchedulePlans.FirstOrDefault(p => p.PlanId == SelectedScheduler.OriginalSchedulerPlan.PlanId);

                if (planToUpdate != null)
                {
                    planToUpdate.Enabled = chkEnable.State == NSCellStateValue.On;
                    settings.Save();
                }
            };
        }

        /// <summary>
        /// Restyles the page for the current light or dark appearance. Each day's state is read
        /// from its box color before the box is redrawn, so selections survive an appearance
        /// change. For example, a highlighted Monday reads true and is drawn highlighted again,
        /// while an off box gets the border color for the new mode.
        /// </summary>
        public override void ViewWillLayout()
        {
            var isDarkMode = Helper.IsViewInDarkMode(View);

            // The view must be layer-backed before its layer's opacity can be set.
            boxDisabled.WantsLayer = true;
            boxDisabled.Layer.Opacity = 0.66f;
            // When the overlay is visible (editing off), it covers the editor at 66% opacity in
            // the page's background tint.
            boxDisabled.FillColor = isDarkMode ? NSColor.FromRgb(38, 36, 35) : NSColor.White;

            SetDayOfWeek(lblMonday, boxMonday, IsWeekdaySelected(boxMonday));
            SetDayOfWeek(lblTuesday, boxTuesday, IsWeekdaySelected(boxTuesday));
            SetDayOfWeek(lblWednesday, boxWednesday, IsWeekdaySelected(boxWednesday));
            SetDayOfWeek(lblThursday, boxThursday, IsWeekdaySelected(boxThursday));
            SetDayOfWeek(lblFriday, boxFriday, IsWeekdaySelected(boxFriday));
            SetDayOfWeek(lblSaturday, boxSaturday, IsWeekdaySelected(boxSaturday));
            SetDayOfWeek(lblSunday, boxSunday, IsWeekdaySelected(boxSunday));

            base.ViewWillLayout();
        }

        /// <summary>
        /// Order matters. SetDaysControlsLayer runs first because the day styling reads and writes
        /// box layers. The collection view is configured before DataSource is built over it.
        /// LoadSettings needs DataSource. The save handlers are attached last.
        /// </summary>
        public override void ViewDidLoad()
        {
            SetDaysControlsLayer();

            scrollView.WantsLayer = true;

            schedulesList.WantsLayer = true;

            listActions.WantsLayer = true;

            SetWeekdayButtonsActions();

            LoadCombos();

            Localize();

            ConfigureCollectionView();

            DataSource = new SchedulerDataSource(schedulesList);

            // Segment 0 adds a plan; any other selected segment removes the current one.
            listActions.Activated += (sender, e) =>
            {
                if (listActions.IsSelectedForSegment(0))
                {
                    AddSchedulePlan();
                }
                else
                {
                    RemoveSchedulePlan();
                }
            };

            // The editor starts disabled and under the overlay until a plan is selected.
            ToggleEditing(false);

            LoadSettings();

            SetSaveActions();

            base.ViewDidLoad();
        }

        /// <summary>
        /// Adds one model per stored plan, in stored order, wrapping the plan itself. A null or
        /// empty plan list returns early and leaves the collection view as it is.
        /// </summary>
        private void LoadSettings()
        {
            if (settings.SchedulePlans == null || settings.SchedulePlans.Count == 0)
            {
                return;
            }

            foreach (var sp in settings.SchedulePlans)
            {
                var model = new SchedulerModel
                {
                    OriginalSchedulerPlan = sp,
                    SchedulerName = sp.Name,
                    SchedulerEnabled = sp.Enabled
                };

                DataSource.Data.Add(model);
            }

            // Reload so the collection view shows the models just added to Data.
            schedulesList.ReloadData();
        }

        /// <summary>
        /// Registers SchedulerController as the item class under the "SchedulerItem" identifier and
        /// uses fixed 170 by 35 items with no insets or spacing. Only one item can be selected at a
        /// time. The delegate receives this controller.
        /// </summary>
        private void ConfigureCollectionView()
        {
            schedulesList.RegisterClassForItem(typeof(SchedulerController), "SchedulerItem");

            var layout = new LeftFlowLayout(false)
            {
                ItemSize = new CGSize(170f, 35f),
                SectionInset = new NSEdgeInsets(0, 0, 0, 0),
                MinimumInteritemSpacing = 0,
                MinimumLineSpacing = 0
            };

            schedulesList.WantsLayer = true;
            schedulesList.Selectable = true;
            schedulesList.AllowsMultipleSelection = false;
            schedulesList.CollectionViewLayout = layout;
            schedulesList.Delegate = new SchedulerViewDelegate(this);
        }

        /// <summary>
        /// Reads the box's current color, so it must run after ToggleDayOfWeek has flipped it. For
        /// example, clicking an off Monday highlights the box, IsWeekdaySelected returns true, and
        /// ActiveDays[1] is saved as true. With no selection nothing is saved, but the box still
        /// changes.
        /// </summary>
        private void SaveDayOfWeek(NSBox box, int day)
        {
            if (SelectedScheduler != null)
            {
                var planToUpdate = settings.SchedulePlans.FirstOrDefault(p => p.PlanId == SelectedScheduler.OriginalSchedulerPlan.PlanId);

                if (planToUpdate != null)
                {
                    planToUpdate.ActiveDays[day] = IsWeekdaySelected(box);
                    settings.Save();
                }
            }
        }

        /// <summary>
        /// Button titles are cleared; the visible day names come from the labels set in Localize.
        /// </summary>
        private void SetWeekdayButtonsActions()
        {
            btnMonday.Title = string.Empty;
            btnTuesday.Title = string.Empty;
            btnWednesday.Title = string.Empty;
            btnThursday.Title = string.Empty;
            btnFriday.Title = string.Empty;
            btnSaturday.Title = string.Empty;
            btnSunday.Title = string.Empty;

            // Each handler flips the day's look and then saves it at that day's ActiveDays index:
            // Monday 1 through Saturday 6, with Sunday 0.
            btnMonday.Activated += (sender, e) =>
            {
                ToggleDayOfWeek(lblMonday, boxMonday);
                SaveDayOfWeek(boxMonday, 1);
            };

            btnTuesday.Activated += (sender, e) =>
            {
                ToggleDayOfWeek(lblTuesday, boxTuesday);
                SaveDayOfWeek(boxTuesday, 2);
            };

            btnWednesday.Activated += (sender, e) =>
            {
                ToggleDayOfWeek(lblWednesday, boxWednesday);
                SaveDayOfWeek(boxWednesday, 3);
            };

            btnThursday.Activated += (sender, e) =>
            {
                ToggleDayOfWeek(lblThursday, boxThursday);
                SaveDayOfWeek(boxThursday, 4);
            };

            btnFriday.Activated += (sender, e) =>
            {
                ToggleDayOfWeek(lblFriday, boxFriday);
                SaveDayOfWeek(boxFriday, 5);
            };

            btnSaturday.Activated += (sender, e) =>
            {
                ToggleDayOfWeek(lblSaturday, boxSaturday);
                SaveDayOfWeek(boxSaturday, 6);
            };

            btnSunday.Activated += (sender, e) =>
            {
                ToggleDayOfWeek(lblSunday, boxSunday);
                SaveDayOfWeek(boxSunday, 0);
            };
        }

        /// <summary>
        /// Every day box and button is made layer-backed because the on/off state and its styling
        /// are stored in box.Layer.
        /// </summary>
        private void SetDaysControlsLayer()
        {
            boxMonday.WantsLayer = true;
            btnMonday.WantsLayer = true;

            boxTuesday.WantsLayer = true;
            btnTuesday.WantsLayer = true;

            boxWednesday.WantsLayer = true;
            btnWednesday.WantsLayer = true;

            boxThursday.WantsLayer = true;
            btnThursday.WantsLayer = true;

            boxFriday.WantsLayer = true;
            btnFriday.WantsLayer = true;

            boxSaturday.WantsLayer = true;
            btnSaturday.WantsLayer = true;

            boxSunday.WantsLayer = true;
            btnSunday.WantsLayer = true;
        }

        /// <summary>
        /// A box counts as selected only when its layer background equals highlightDayColor. Clear
        /// or any other color means off.
        /// </summary>
        private bool IsWeekdaySelected(NSBox dayBox)
        {
            return dayBox.Layer.BackgroundColor == highlightDayColor;
        }

        /// <summary>
        /// Flips a day between the two looks that SetDayOfWeek draws, choosing by the current
        /// background. A style change in one method must be copied to the other, or toggled and
        /// reloaded days will look different.
        /// </summary>
        private void ToggleDayOfWeek(NSTextField label, NSBox box)
        {
            var isDarkMode = Helper.IsViewInDarkMode(this.View);

            if (box.Layer.BackgroundColor == highlightDayColor)
            {
                box.Layer.BorderWidth = 0.6f;
                // Off style: a 0.6-point border, translucent light gray in dark mode and solid
                // gray in light mode, with a clear fill.
                box.Layer.BorderColor = isDarkMode ? NSColor.FromRgba(237, 235, 234, 0.50f).CGColor : NSColor.FromRgb(165, 165, 165).CGColor;

                box.Layer.BackgroundColor = NSColor.Clear.CGColor;
                label.TextColor = isDarkMode ? NSColor.White : NSColor.Black;
            }
            else
            {
                box.Layer.BorderWidth = 0f;
                box.Layer.BorderColor = NSColor.Clear.CGColor;

                box.Layer.BackgroundColor = highlightDayColor;
                label.TextColor = NSColor.White;
            }
        }

        /// <summary>
        /// Draws an explicit state. On means highlight fill, no border and a white label. Off means
        /// the bordered, clear look with a label that matches the appearance.
        /// </summary>
        private void SetDayOfWeek(NSTextField label, NSBox box, bool on)
        {
            var isDarkMode = Helper.IsViewInDarkMode(this.View);

            if (on)
            {
                box.Layer.BorderWidth = 0f;
                box.Layer.BorderColor = NSColor.Clear.CGColor;

                box.Layer.BackgroundColor = highlightDayColor;
                label.TextColor = NSColor.White;
            }
            else
            {
                box.Layer.BorderWidth = 0.6f;
                box.Layer.BorderColor = isDarkMode ? NSColor.FromRgba(237, 235, 234, 0.50f).CGColor : NSColor.FromRgb(165, 165, 165).CGColor;

                box.Layer.BackgroundColor = NSColor.Clear.CGColor;
                label.TextColor = isDarkMode ? NSColor.White : NSColor.Black;
            }
        }

        /// <summary>
        /// Takes the window controller as VDSettingsWindow; with any other controller type the
        /// field becomes null.
        /// </summary>
        public override void ViewDidAppear()
        {
            myWindow = View.Window.WindowController as VDSettingsWindow;

            base.ViewDidAppear();
        }

        /// <summary>
        /// Fills labels and checkbox titles from LocExtension keys and sets the header to the
        /// 13-point title bar font.
        /// </summary>
        private void Localize()
        {
            lblHeader.StringValue = LocExtension.GetString("SchedulerSettings");
            lblHeader.Font = NSFont.TitleBarFontOfSize(13);

            lblMonday.StringValue = LocExtension.GetString("MondayShort");
            lblTuesday.StringValue = LocExtension.GetString("TuesdayShort");
            lblWednesday.StringValue = LocExtension.GetString("WednesdayShort");
            lblThursday.StringValue = LocExtension.GetString("ThursdayShort");
            lblFriday.StringValue = LocExtension.GetString("FridayShort");
            lblSaturday.StringValue = LocExtension.GetString("SaturdayShort");
            lblSunday.StringValue = LocExtension.GetString("SundayShort");

            lblPlanName.StringValue = LocExtension.GetString("SchedulerName");
            lblPlanType.StringValue = LocExtension.GetString("SchedulerType");

            lblActive.StringValue = LocExtension.GetString("SchedulerActiveBetween");
            lblAnd.StringValue = LocExtension.GetString("ScheduleTo");

            chkIdle.Title = LocExtension.GetString("PerformWhenIdle");
            chkPower.Title = LocExtension.GetString("EnableConversionSchedulerWhenACPower");
            chkEnable.Title = LocExtension.GetString("EnableScheduler");
        }

        /// <summary>
        /// A single chained assignment gives every editor control the same Enabled value, and the
        /// overlay is shown exactly when editing is off. listActions is not in the chain, so add
        /// and remove stay usable.
        /// </summary>
        private void ToggleEditing(bool enable)
        {
            chkPower.Enabled = chkEnable.Enabled = cmbIdle.Enabled = chkIdle.Enabled = timeTo.Enabled = timeFrom.Enabled = cmbPlanType.Enabled = txtPlanName.Enabled = btnSunday.Enabled = btnSaturday.Enabled = btnFriday.Enabled = btnThursday.Enabled = btnWednesday.Enabled = btnTuesday.Enabled = btnMonday.Enabled = enable;
            boxDisabled.Hidden = enable;
        }

        /// <summary>
        /// Needs a selection. The plan is removed from settings by PlanId and saved. The model is
        /// removed from the list even when no stored plan matched. Then the selection is cleared,
        /// the view reloaded and deselected, and editing turned off.
        /// </summary>
        private void RemoveSchedulePlan()
        {
            if (SelectedScheduler == null)
            {
                return;
            }

            var planToRemove = settings.SchedulePlans.FirstOrDefault(p => p.PlanId == SelectedScheduler.OriginalSchedulerPlan.PlanId);

            if (planToRemove != null)
            {
                settings.SchedulePlans.Remove(planToRemove);
                settings.Save();
            }

            DataSource.Data.Remove(SelectedScheduler);
            SelectedScheduler = null;

            schedulesList.ReloadData();
            schedulesList.DeselectAll(this);

            ToggleEditing(false);
        }

        /// <summary>
        /// Stops with the feature dialog when the scheduler is not available. Otherwise it builds a
        /// disabled Download plan active 02:00 to 05:00 on Monday through Friday, saves it to
        /// settings first, then adds its model, reloads the list and selects it.
        /// </summary>
        private void AddSchedulePlan()
        {
            if (!FunctionalityManagementCore.Instance.CheckAvailability(FunctionalityManagementCore.LimitedFunctions.SchedulerSettings, false))
            {
                Helper.ShowPlusFeaturesRequired(MainStoryBoard, PlusFeatureWarnings.SchedulerSettings, null);
                return;
            }

            // The id is a new GUID with its hyphens removed and letters uppercased: 32 hex
            // characters.
            var plan = new SchedulePlan(Guid.NewGuid().ToString().Replace("-", string.Empty).ToUpper())
            {
                Name = "New Schedule Plan",
                Type = ShedulerType.Download,
                Enabled = false
            };

            // Defaults use today's date at 02:00 and 05:00; only the time of day is meaningful.
            var deafultStart = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 2, 0, 0);
            var deafultFinish = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 5, 0, 0);

            plan.SchedulerStartTime = deafultStart;
            plan.SchedulerEndTime = deafultFinish;

            // Sunday (0) and Saturday (6) start off, and indices 1 to 5 start on.
            plan.ActiveDays[0] = false;
            plan.ActiveDays[1] = true;
            plan.ActiveDays[2] = true;
            plan.ActiveDays[3] = true;
            plan.ActiveDays[4] = true;
            plan.ActiveDays[5] = true;
            plan.ActiveDays[6] = false;

            settings.SchedulePlans.Add(plan);
            settings.Save();

            var model = new SchedulerModel
            {
                OriginalSchedulerPlan = plan,
                SchedulerName = plan.Name,
                SchedulerEnabled = false
            };

            DataSource.Data.Add(model);
            schedulesList.ReloadData();

            // Selection happens after ReloadData, so the new model already has an item in the
            // view.
            SelectSchedule(model);
        }

        /// <summary>
        /// Walks section 0 and marks as Selected only the item whose plan has the same PlanId,
        /// skipping any index that yields no SchedulerController. The delegate is then given the
        /// model through SetManualSelection.
        /// </summary>
        private void SelectSchedule(SchedulerModel model)
        {
            for (int i = 0; i < schedulesList.GetNumberOfItems(0); i++)
            {
                var item = schedulesList.ItemAtIndex(i) as SchedulerController;

                if (item == null)
                    continue;

                item.Selected = item.SchedulerItem.OriginalSchedulerPlan.PlanId == model.OriginalSchedulerPlan.PlanId;
            }

            ((schedulesList.Delegate as SchedulerViewDelegate)).SetManualSelection(model);
        }

        /// <summary>
        /// Each row pairs an enum's integer, written as a string, with its localized title. The
        /// selection and save handlers parse that string back with Convert.ToInt16.
        /// </summary>
        private void LoadCombos()
        {
            var options = new string[,] 
            {
               { ((int)ShedulerType.Download).ToString(), LocExtension.GetString("DownloadScheduler") },
               { ((int)ShedulerType.Conversion).ToString(), LocExtension.GetString("ConversionScheduler") },
            };

            LoadArrayInNSPopupButton(cmbPlanType, options);

            options = new string[,] 
            {
               { ((int)ShedulerActivationDelay.TenMinutes).ToString(), LocExtension.GetString("Option10min") },
               { ((int)ShedulerActivationDelay.FifteenMinutes).ToString(), LocExtension.GetString("Option15min") },
               { ((int)ShedulerActivationDelay.ThirtyMinutes).ToString(), LocExtension.GetString("Option30min") },
               { ((int)ShedulerActivationDelay.FourtyFiveMinutes).ToString(), LocExtension.GetString("Option45min") },
               { ((int)ShedulerActivationDelay.SixtyMinutes).ToString(), LocExtension.GetString("Option60min") },
               { ((int)ShedulerActivationDelay.NinetyMinutes).ToString(), LocExtension.GetString("Option90min") },
            };

            LoadArrayInNSPopupButton(cmbIdle, options);
        }

        /// <summary>
        /// Clears the menu and adds one item per row. Column 0 becomes the represented NSString and
        /// column 1 the title. The row count is Length / 2 because the array has two columns; for
        /// example, the six-row delay table has Length 12, which gives 6 items.
        /// </summary>
        private void LoadArrayInNSPopupButton(NSPopUpButton btn, string[,] data)
        {
            btn.Menu.RemoveAllItems();

            var length = data.Length / 2;

            for (int i = 0; i < length; i++)
            {
                var menuItem = new NSMenuItem();
                menuItem.Title = data[i, 1];
                menuItem.RepresentedObject = (NSString)data[i, 0];

                btn.Menu.AddItem(menuItem);
            }
        }
#endregion

        #region Actions
        /// <summary>
        /// A null sender is ignored. Otherwise the window is closed through myWindow, which
        /// ViewDidAppear must already have set.
        /// </summary>
        [Action("CloseWindowCommand:")]
        void CloseWindowCommand(NSObject sender)
        {
            if (sender == null)
                return;

            myWindow.Window.Close();
        }

        /// <summary>
        /// A null sender is ignored. Otherwise the main controller's forward target becomes the
        /// window's SchedulerController, and the main controller replaces this page as the window
        /// content.
        /// </summary>
        [Action("GoBackCommand:")]
        void GoBackCommand(NSObject sender)
        {
            if (sender == null)
                return;

            myWindow.MainController.ForwardController = myWindow.SchedulerController;
            // The stored position keeps the X and sets Y to Y + Height - 234. For example, a frame
            // at Y 300 with height 500 gives 566, which is 234 below the current top edge at 800.
            myWindow.WindowPosition = new CGPoint(myWindow.Window.Frame.X, myWindow.Window.Frame.Y + myWindow.Window.Frame.Height - 234);

            myWindow.Window.ContentViewController = myWindow.MainController;
        } 
        #endregion

        #region Outlets
        /// <summary>
        /// The outlets below are connected from the storyboard and are null until the view loads.
        /// </summary>
        [Outlet]
        NSBox boxContent { get; set; }

        [Outlet]
        NSBox boxDisabled { get; set; }

        [Outlet]
        NSBox boxFriday { get; set; }

        [Outlet]
        NSBox boxMonday { get; set; }

        [Outlet]
        NSBox boxSaturday { get; set; }

        [Outlet]
        NSBox boxSunday { get; set; }

        [Outlet]
        NSBox boxThursday { get; set; }

        [Outlet]
        NSBox boxTop { get; set; }

        [Outlet]
        NSBox boxTuesday { get; set; }

        [Outlet]
        NSBox boxWednesday { get; set; }

        [Outlet]
        NSButton btnFriday { get; set; }

        [Outlet]
        NSButton btnMonday { get; set; }

        [Outlet]
        NSButton btnSaturday { get; set; }

        [Outlet]
        NSButton btnSunday { get; set; }

        [Outlet]
        NSButton btnThursday { get; set; }

        [Outlet]
        NSButton btnTuesday { get; set; }

        [Outlet]
        NSButton btnWednesday { get; set; }

        [Outlet]
        NSButton chkEnable { get; set; }

        [Outlet]
        NSButton chkIdle { get; set; }

        [Outlet]
        NSButton chkPower { get; set; }

        [Outlet]
        NSPopUpButton cmbIdle { get; set; }

        [Outlet]
        NSPopUpButton cmbPlanType { get; set; }

        [Outlet]
        NSTextField lblActive { get; set; }

        [Outlet]
        NSTextField lblAnd { get; set; }

        [Outlet]
        NSTextField lblFriday { get; set; }

        [Outlet]
        NSTextField lblHeader { get; set; }

        [Outlet]
        NSTextField lblMonday { get; set; }

        [Outlet]
        NSTextField lblPlanName { get; set; }

        [Outlet]
        NSTextField lblPlanType { get; set; }

        [Outlet]
        NSTextField lblSaturday { get; set; }

        [Outlet]
        NSTextField lblSunday { get; set; }

        [Outlet]
        NSTextField lblThursday { get; set; }

        [Outlet]
        NSTextField lblTuesday { get; set; }

        [Outlet]
        NSTextField lblWednesday { get; set; }

        [Outlet]
        NSSegmentedControl listActions { get; set; }

        [Outlet]
        NSCollectionView schedulesList { get; set; }

        [Outlet]
        NSScrollView scrollView { get; set; }

        [Outlet]
        NSDatePicker timeFrom { get; set; }

        [Outlet]
        NSDatePicker timeTo { get; set; }

        /// <summary>
        /// Its TextChanged event drives saving the plan name in SetSaveActions.
        /// </summary>
        [Outlet]
        VDTextBox txtPlanName { get; set; }

        /// <summary>
        /// Disposes each outlet that is set and then nulls its property; outlets that are already
        /// null are skipped.
        /// </summary>
        void ReleaseDesignerOutlets()
        {
            if (boxTop != null)
            {
                boxTop.Dispose();
                boxTop = null;
            }

            if (boxContent != null)
            {
                boxContent.Dispose();
                boxContent = null;
            }

            if (boxDisabled != null)
            {
                boxDisabled.Dispose();
                boxDisabled = null;
            }

            if (boxFriday != null)
            {
                boxFriday.Dispose();
                boxFriday = null;
            }

            if (boxMonday != null)
            {
                boxMonday.Dispose();
                boxMonday = null;
            }

            if (boxSaturday != null)
            {
                boxSaturday.Dispose();
                boxSaturday = null;
            }

            if (boxSunday != null)
            {
                boxSunday.Dispose();
                boxSunday = null;
            }

            if (boxThursday != null)
            {
                boxThursday.Dispose();
                boxThursday = null;
            }

            if (boxTuesday != null)
            {
                boxTuesday.Dispose();
                boxTuesday = null;
            }

            if (boxWednesday != null)
            {
                boxWednesday.Dispose();
                boxWednesday = null;
            }

            if (btnFriday != null)
            {
                btnFriday.Dispose();
                btnFriday = null;
            }

            if (btnMonday != null)
            {
                btnMonday.Dispose();
                btnMonday = null;
            }

            if (btnSaturday != null)
            {
                btnSaturday.Dispose();
                btnSaturday = null;
            }

            if (btnSunday != null)
            {
                btnSunday.Dispose();
                btnSunday = null;
            }

            if (btnThursday != null)
            {
                btnThursday.Dispose();
                btnThursday = null;
            }

            if (btnTuesday != null)
            {
                btnTuesday.Dispose();
                btnTuesday = null;
            }

            if (btnWednesday != null)
            {
                btnWednesday.Dispose();
                btnWednesday = null;
            }

            if (chkEnable != null)
            {
                chkEnable.Dispose();
                chkEnable = null;
            }

            if (chkIdle != null)
            {
                chkIdle.Dispose();
                chkIdle = null;
            }

            if (chkPower != null)
            {
                chkPower.Dispose();
                chkPower = null;
            }

            if (cmbIdle != null)
            {
                cmbIdle.Dispose();
                cmbIdle = null;
            }

            if (cmbPlanType != null)
            {
                cmbPlanType.Dispose();
                cmbPlanType = null;
            }

            if (lblActive != null)
            {
                lblActive.Dispose();
                lblActive = null;
            }

            if (lblAnd != null)
            {
                lblAnd.Dispose();
                lblAnd = null;
            }

            if (lblFriday != null)
            {
                lblFriday.Dispose();
                lblFriday = null;
            }

            if (lblHeader != null)
            {
                lblHeader.Dispose();
                lblHeader = null;
            }

            if (lblMonday != null)
            {
                lblMonday.Dispose();
                lblMonday = null;
            }

            if (lblPlanName != null)
            {
                lblPlanName.Dispose();
                lblPlanName = null;
            }

            if (lblPlanType != null)
            {
                lblPlanType.Dispose();
                lblPlanType = null;
            }

            if (lblSaturday != null)
            {
                lblSaturday.Dispose();
                lblSaturday = null;
            }

            if (lblSunday != null)
            {
                lblSunday.Dispose();
                lblSunday = null;
            }

            if (lblThursday != null)
            {
                lblThursday.Dispose();
                lblThursday = null;
            }

            if (lblTuesday != null)
            {
                lblTuesday.Dispose();
                lblTuesday = null;
            }

            if (lblWednesday != null)
            {
                lblWednesday.Dispose();
                lblWednesday = null;
            }

            if (listActions != null)
            {
                listActions.Dispose();
                listActions = null;
            }

            if (schedulesList != null)
            {
                schedulesList.Dispose();
                schedulesList = null;
            }

            if (scrollView != null)
            {
                scrollView.Dispose();
                scrollView = null;
            }

            if (timeFrom != null)
            {
                timeFrom.Dispose();
                timeFrom = null;
            }

            if (timeTo != null)
            {
                timeTo.Dispose();
                timeTo = null;
            }

            if (txtPlanName != null)
            {
                txtPlanName.Dispose();
                txtPlanName = null;
            }
        }
        #endregion
    }
}
