using System;
using Telmetra.StarDynasties.Engine.DomainComponentModel;

namespace Telmetra.StarDynasties.Engine
{
    /// <summary>
    /// Converts the raw ticks in the Galaxy class into human readable dates/times,
    /// </summary>
    internal class TimeDom : Domain
    {
        /// <summary>
        /// Six months per tick, which makes two ticks per year and matches YearsToTicksMultiplier.
        /// Change both together.
        /// </summary>
        public const int TicksToMonthsMultiplier = 6;

        /// <summary>
        /// In-game (not simulation) years to conversion ticks multiplier.
        /// If the simulation triggers one turn per in-game year, this is 1.
        /// If the simulation triggers two turns per in-game year, this is 2
        /// etc.
        /// </summary>
        public const int YearsToTicksMultiplier = 2; // 2 turns per year

        private DateTime SimulationStartDate;

        public override void Awake()
        {
            // Tick zero maps to this date; every converted date is measured from it.
            SimulationStartDate = new DateTime(2500, 1, 1);
        }

        /// <summary>
        /// Get the date time.
        /// </summary>
        /// <param name="yearsToAdd"></param>
        /// <returns></returns>
        public WorldTime GetTimeWithDelta(int yearsToAdd)
        {
            // The returned time's second argument is always zero, whatever the current subtick is.
            return new WorldTime(Game.Galaxy.CurrentTime.Tick + YearsToTicks(yearsToAdd), 0);
        }

        /// <summary>
        /// Get the current date and time as a C# date time.
        /// </summary>
        /// <returns></returns>
        public DateTime GetCurrentDateTime()
        {
            return ConvertToDateTime(Game.Galaxy.CurrentTime);
        }

        internal DateTime ConvertToDateTime(WorldTime worldTime)
        {
            // Each tick is six months, so tick 3 maps to 18 months after the start date, giving
            // July 2501.
            return SimulationStartDate.AddMonths(worldTime.Tick * TicksToMonthsMultiplier);
        }

        internal static string ConvertDurationToText(int ticks)
        {
            // For example, 5 ticks are 30 months, giving "2 years, 6 months". One tick gives "6
            // months".
            var month = ticks * TimeDom.TicksToMonthsMultiplier;
            if (month < 12)
            {
                return month + " months";
            }
            else if (month == 12)
            {
                return "1 year";
            }
            // If it's perfectly divisible, skip the months text.
            else if (month%12 == 0)
            {
                return (month/12) + " years";
            }
            else
            {
                return (month/12) + " years, " + (month%12) + " months";
            }
        }

        /// <summary>
        /// Converts an amount of years in time to the Time class tick values.
        /// Rounds to the nearest tick.
        /// </summary>
        /// <param name="years"></param>
        /// <returns></returns>
        internal static int YearsToTicks(int years)
        {
            return YearsToTicks((float)years);
        }

        internal static int YearsToTicks(float years)
        {
            // Math.Round uses banker's rounding by default, so 0.25 years becomes 0.5, which
            // rounds to 0 ticks.
            return (int)Math.Round(years * YearsToTicksMultiplier);
        }

        /// <summary>
        /// Turns monthly time into ticks. Rounding off.
        /// </summary>
        /// <param name="months"></param>
        /// <returns></returns>
        internal static int MonthsToTicks(int months)
        {
            // 3 months is 0.5 ticks, which rounds to 0 under banker's rounding. 9 months is 1.5
            // ticks, which rounds to 2.
            return (int)Math.Round(months / (float)TimeDom.TicksToMonthsMultiplier);
        }

        /// <summary>
        /// Turns ticks into months.
        /// </summary>
        /// <param name="ticks"></param>
        /// <returns></returns>
        internal static int TicksToMonths(int ticks)
        {
            return ticks * TimeDom.TicksToMonthsMultiplier;
        }

        /// <summary>
        /// Turns ticks into years.
        /// </summary>
        /// <param name="ticks"></param>
        /// <returns></returns>
        internal static float TicksToYears(float ticks)
        {
            // 3 ticks are 18 months, which is 1.5 years.
            return ((ticks) * TicksToMonthsMultiplier) / 12.0f;
        }

        /// <summary>
        /// Get the difference between end and the start time in years.
        /// Rounds down.
        /// </summary>
        /// <param name="startTime"></param>
        /// <param name="endTime"></param>
        /// <returns></returns>
        internal static int FloorDifferenceInYears(WorldTime startTime, WorldTime endTime)
        {
            // Floor rounds toward negative infinity, so when the end is one tick before the start
            // the result is -1, not 0.
            return (int)(Math.Floor(TicksToYears(endTime.Tick - startTime.Tick)));
        }

        internal void IncrementCurrentTick()
        {
            Game.Galaxy.IncrementCurrentTick();
        }

        internal void IncrementCurrentSubtick()
        {
            Game.Galaxy.IncrementCurrentSubtick();
        }
    }
}
