using System;
using System.Xml.Serialization;
using VD.Core.Common;
using VD.Core.Enums;

namespace VD.Core.Models
{
    /// <summary>
    /// A time window in which downloads or conversions (Type) may run: each active day (0 is
    /// Sunday) from the time of day of SchedulerStartTime to that of SchedulerEndTime, the next
    /// day's when the end is not later than the start. Kept in ApplicationSettings.SchedulePlans.
    /// </summary>
    public class SchedulePlan : Notifier
    {
        private string _name;
        private ShedulerType _type;
        private bool _enabled;
        private DateTime _schedulerStartTime;
        private DateTime _schedulerEndTime;
        private bool _conversionWhenPCIdle;
        private ShedulerActivationDelay _activationDelay = ShedulerActivationDelay.TenMinutes;
        private bool _acPowerOnly;

        /// <summary>
        /// For the settings file.
        /// </summary>
        public SchedulePlan()
        {
        }

        public SchedulePlan(string planId)
        {
            PlanId = planId;
        }

        /// <summary>
        /// The plan's identity, given when it is made; set otherwise only by the settings file.
        /// </summary>
        public string PlanId { get; set; }

        public string Name
        {
            get { return _name; }
            set { _name = value; NotifyPropertyChanged(nameof(Name)); }
        }

        public ShedulerType Type
        {
            get { return _type; }
            set { _type = value; NotifyPropertyChanged(nameof(Type)); }
        }

        public bool Enabled
        {
            get { return _enabled; }
            set { _enabled = value; NotifyPropertyChanged(nameof(Enabled)); }
        }

        /// <summary>
        /// Only its time of day counts.
        /// </summary>
        public DateTime SchedulerStartTime
        {
            get { return _schedulerStartTime; }
            set
            {
                _schedulerStartTime = value;
                NotifyPropertyChanged(nameof(SchedulerStartTime));
                NotifyPropertyChanged(nameof(SchedulerTimeFrom));
            }
        }

        /// <summary>
        /// Only its time of day counts.
        /// </summary>
        public DateTime SchedulerEndTime
        {
            get { return _schedulerEndTime; }
            set
            {
                _schedulerEndTime = value;
                NotifyPropertyChanged(nameof(SchedulerEndTime));
                NotifyPropertyChanged(nameof(SchedulerTimeTo));
            }
        }

        [XmlIgnore]
        public TimeSpan? SchedulerTimeFrom => SchedulerStartTime.TimeOfDay;

        [XmlIgnore]
        public TimeSpan? SchedulerTimeTo => SchedulerEndTime.TimeOfDay;

        /// <summary>
        /// The days the plan is active on, Sunday first.
        /// </summary>
        public bool[] ActiveDays { get; set; } = new bool[7];

        /// <summary>
        /// Whether the plan starts only once the computer has been idle for ActivationDelay.
        /// </summary>
        public bool ConversionWhenPCIdle
        {
            get { return _conversionWhenPCIdle; }
            set { _conversionWhenPCIdle = value; NotifyPropertyChanged(nameof(ConversionWhenPCIdle)); }
        }

        public ShedulerActivationDelay ActivationDelay
        {
            get { return _activationDelay; }
            set { _activationDelay = value; NotifyPropertyChanged(nameof(ActivationDelay)); }
        }

        /// <summary>
        /// Whether the plan runs only while the computer is on mains power.
        /// </summary>
        public bool ACPowerOnly
        {
            get { return _acPowerOnly; }
            set { _acPowerOnly = value; NotifyPropertyChanged(nameof(ACPowerOnly)); }
        }

        /// <summary>
        /// Whether the time is inside one of the plan's windows; next is the start of the first
        /// window after it, or null when the plan has no active day.
        /// </summary>
        internal bool IsOpenAt(DateTime time, out DateTime? next)
        {
            next = null;
            bool open = false;
            TimeSpan from = SchedulerStartTime.TimeOfDay;
            TimeSpan to = SchedulerEndTime.TimeOfDay;
            TimeSpan length = to > from ? to - from : to - from + TimeSpan.FromDays(1);
            // A window may have started the day before and run past midnight.
            for (int day = -1; day <= 7; day++)
            {
                DateTime date = time.Date.AddDays(day);
                if (ActiveDays == null || ActiveDays.Length < 7 || !ActiveDays[(int)date.DayOfWeek])
                {
                    continue;
                }
                DateTime start = date + from;
                if (start <= time && time < start + length)
                {
                    open = true;
                }
                else if (start > time && (next == null || start < next))
                {
                    next = start;
                }
            }
            return open;
        }
    }
}
