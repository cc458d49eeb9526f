using System;
using System.Drawing;
using System.Windows.Forms;
using Wormhole.Common;

namespace Wormhole.Manager.Common.Controls
{
    /// <summary>
    /// Edits when a module is backed up: once or twice a day at set times, every few hours or
    /// minutes, or when the backup drive is connected. A frequency it does not offer is kept.
    /// </summary>
    internal class ScheduleEditor : UserControl
    {
        private RadioButton rbDaily = new RadioButton();
        private RadioButton rbTwice = new RadioButton();
        private RadioButton rbHours = new RadioButton();
        private RadioButton rbMinutes = new RadioButton();
        private RadioButton rbDrive = new RadioButton();
        private DateTimePicker dtHour1 = new DateTimePicker();
        private DateTimePicker dtHour2 = new DateTimePicker();
        private NumericUpDown numHours = new NumericUpDown();
        private NumericUpDown numMinutes = new NumericUpDown();
        private Label lblCustom = new Label();

        /// <summary>
        /// Raised when the user changes any value.
        /// </summary>
        public event EventHandler Changed;

        /// <summary>
        /// Lays out the choices.
        /// </summary>
        public ScheduleEditor()
        {
            Place(rbDaily, "Once a day at", 0, 160);
            Place(rbTwice, "Twice a day, also at", 28, 160);
            Place(rbHours, "Every (hours)", 56, 160);
            Place(rbMinutes, "Every (minutes)", 84, 160);
            Place(rbDrive, "Each time I connect my backup drive", 112, 300);
            foreach (DateTimePicker picker in new DateTimePicker[] { dtHour1, dtHour2 })
            {
                picker.Format = DateTimePickerFormat.Custom;
                picker.CustomFormat = "HH:mm";
                picker.ShowUpDown = true;
                picker.Width = 80;
                picker.ValueChanged += new EventHandler(Value_Changed);
            }
            dtHour1.Location = new Point(170, 0);
            dtHour2.Location = new Point(170, 28);
            numHours.SetBounds(170, 56, 80, 20);
            // Hours run from 1 to 168 (one week) and minutes from 5 to 1440 (one day).
            numHours.Minimum = 1;
            numHours.Maximum = 168;
            numMinutes.SetBounds(170, 84, 80, 20);
            numMinutes.Minimum = 5;
            numMinutes.Maximum = 1440;
            numHours.ValueChanged += new EventHandler(Value_Changed);
            numMinutes.ValueChanged += new EventHandler(Value_Changed);
            lblCustom.SetBounds(0, 140, 420, 18);
            lblCustom.ForeColor = Color.DimGray;
            lblCustom.Text = "This folder has a custom schedule, which is kept unless you choose another one.";
            Controls.AddRange(new Control[] { dtHour1, dtHour2, numHours, numMinutes, lblCustom });
            Size = new Size(430, 162);
        }

        private void Place(RadioButton Button, string Text, int Top, int Width)
        {
            Button.Text = Text;
            Button.SetBounds(0, Top, Width, 22);
            Button.CheckedChanged += new EventHandler(Value_Changed);
            Controls.Add(Button);
        }

        private void Value_Changed(object sender, EventArgs e)
        {
            // No choice checked means the frequency is not one of the five offered, which
            // SaveSchedule leaves as it is.
            lblCustom.Visible = !(rbDaily.Checked || rbTwice.Checked || rbHours.Checked || rbMinutes.Checked || rbDrive.Checked);
            if (Changed != null)
            {
                Changed(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Shows a schedule; Count is the interval of the hourly and minute schedules.
        /// </summary>
        public void LoadSchedule(Definitions.Frequencies Frequency, int Count, DateTime Hour1, DateTime Hour2)
        {
            // Each assignment raises CheckedChanged, so Changed fires during loading too.
            rbDaily.Checked = Frequency == Definitions.Frequencies.Daily;
            rbTwice.Checked = Frequency == Definitions.Frequencies.TwiceDaily;
            rbHours.Checked = Frequency == Definitions.Frequencies.Hourly;
            rbMinutes.Checked = Frequency == Definitions.Frequencies.Minute;
            rbDrive.Checked = Frequency == Definitions.Frequencies.UponDrive;
            // Only hour and minute are used. The date is fixed at 2000-01-01 because a stored time
            // of day on year 1 is below the picker's minimum date, and setting it would throw.
            dtHour1.Value = new DateTime(2000, 1, 1, Hour1.Hour, Hour1.Minute, 0);
            dtHour2.Value = new DateTime(2000, 1, 1, Hour2.Hour, Hour2.Minute, 0);
            // Setting Value outside Minimum..Maximum throws, so Count is clamped first: 0 shows 1
            // and 500 shows 168. The modes not chosen get 24 hours and 30 minutes.
            numHours.Value = rbHours.Checked ? Math.Max(1, Math.Min(168, Count)) : 24;
            numMinutes.Value = rbMinutes.Checked ? Math.Max(5, Math.Min(1440, Count)) : 30;
            // Set here as well because when no Checked value changes, Value_Changed does not run.
            lblCustom.Visible = !(rbDaily.Checked || rbTwice.Checked || rbHours.Checked || rbMinutes.Checked || rbDrive.Checked);
        }

        /// <summary>
        /// Writes the chosen schedule into the module; a kept custom schedule is not touched.
        /// </summary>
        public void SaveSchedule(XMLModule Module)
        {
            // With nothing checked, nothing is written, so a custom frequency survives.
            if (rbDaily.Checked || rbTwice.Checked)
            {
                Module.Frequency = rbDaily.Checked ? Definitions.Frequencies.Daily : Definitions.Frequencies.TwiceDaily;
                Module.FrequencyHoursOrMinutes = 1;
                // Only the time of day is stored; the date part is year 1.
                Module.Hour1 = new DateTime(1, 1, 1, dtHour1.Value.Hour, dtHour1.Value.Minute, 0);
                Module.Hour2 = new DateTime(1, 1, 1, dtHour2.Value.Hour, dtHour2.Value.Minute, 0);
            }
            else if (rbHours.Checked)
            {
                Module.Frequency = Definitions.Frequencies.Hourly;
                Module.FrequencyHoursOrMinutes = (int)numHours.Value;
            }
            else if (rbMinutes.Checked)
            {
                Module.Frequency = Definitions.Frequencies.Minute;
                Module.FrequencyHoursOrMinutes = (int)numMinutes.Value;
            }
            else if (rbDrive.Checked)
            {
                // The interval and the times stay as they were.
                Module.Frequency = Definitions.Frequencies.UponDrive;
            }
        }

        /// <summary>
        /// An error text when the schedule cannot work, or "" when it can.
        /// </summary>
        public string Verify()
        {
            // Only hour and minute are compared, matching the HH:mm the pickers show.
            if (rbTwice.Checked && dtHour1.Value.Hour == dtHour2.Value.Hour && dtHour1.Value.Minute == dtHour2.Value.Minute)
            {
                return "The two daily backup times must differ.";
            }
            return "";
        }
    }
}
