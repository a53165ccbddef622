/*
 * Turns a DurationConstraint's text bounds into millisecond integers when it is constructed, and
 * on Execute posts them in a DurationMessage through SchedulingMQ. The engine places it right
 * after the message that starts the constraint, so the message's Begin event goes out first.
 */
using MelveRel.Engine.SchedulingEngine.MQ;
using MelveRel.Engine.SequenceEngine.Semantics;
using System.Text.RegularExpressions;

namespace MelveRel.Engine.SequenceEngine.Syntax
{
    internal class DurationConstraintActivation : IActivation
    {
        /// <summary>
        /// Requires duration.specification to be non-null, since both bounds are read from it. A
        /// bound that is missing, has no letter unit or fails to parse leaves its value at 0. The
        /// unit min multiplies by 60000 and s by 1000, and any other unit is taken as milliseconds;
        /// the cast truncates, so 1.5min gives 90000 and 0.0015s gives 1.
        /// </summary>
        public DurationConstraintActivation(DurationConstraint duration)
        {
            this.durationConstraint = duration;


            if (TryTimeSpitting(duration.specification.max, out string timeStr, out string unitStr))
            {
                // double.TryParse uses the current culture, so the decimal separator it accepts
                // depends on the machine's settings.
                if (double.TryParse(timeStr, out double time))
                {
                    // Units are matched case-sensitively, so S or Min fall through to the
                    // millisecond default.
                    switch (unitStr)
                    {
                        case "min":
                            this.maxValue = (int)(time * 1000 * 60);
                            break;
                        case "s":
                            this.maxValue = (int)(time * 1000);
                            break;
                        default:
                            this.maxValue = (int)time;
                            break;
                    }
                }
            }

            if (TryTimeSpitting(duration.specification.min, out timeStr, out unitStr))
            {
                if (double.TryParse(timeStr, out double time))
                {
                    switch (unitStr)
                    {
                        case "min":
                            this.minValue = (int)(time * 1000 * 60);
                            break;
                        case "s":
                            this.minValue = (int)(time * 1000);
                            break;
                        default:
                            this.minValue = (int)time;
                            break;
                    }
                }
            }
        }

        public string InstanceKey { get; set; }
        public string ContextKey { get; set; }
        public string Key { get; set; }
        private DurationConstraint durationConstraint;

        private int maxValue = 0;
        private int minValue = 0;

        /// <summary>
        /// Sends the bounds computed once in the constructor; later changes to the constraint do
        /// not affect them.
        /// </summary>
        public void Execute()
        {
            string id = "";
            DurationMessageEventArg arg = new DurationMessageEventArg();
            {
                arg.Sender = null;
                arg.Message = new DurationMessage()
                {
                    MinValue = minValue,
                    MaxValue = maxValue,
                    CallBack = (int value) =>
                    {
                    }
                };
            }
            SchedulingMQ.SendMessage(id, arg);
        }
        /// <summary>
        /// Takes the first run of digits and dots followed by letters anywhere in the text, so max
        /// 2.5s gives time 2.5 and unit s. A run such as 1.2.3s matches here but then fails number
        /// parsing.
        /// </summary>
        private bool TryTimeSpitting(string str, out string time, out string unit)
        {
            time = string.Empty;
            unit = string.Empty;
            if (string.IsNullOrEmpty(str))
                return false;

            string pattern = @"([\d.]+)([a-zA-Z]+)";
            Match match = Regex.Match(str, pattern);

            if (match.Success)
            {
                time = match.Groups[1].Value;
                unit = match.Groups[2].Value;
                return true;
            }
            else
            {
                return false;
            }


        }
    }
}
