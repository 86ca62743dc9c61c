/*
 * Static working-day calendar built from one fixed list of day.month holidays plus the Friday
 * before Easter and Easter Monday. IsWorkDay combines the Saturday/Sunday test with IsHolidayDay.
 * The stepping methods and GetWorkDaysCount all build on IsWorkDay, and EasterSundayOf supplies
 * the Gregorian Easter date that the Easter holidays are offset from.
 */
using System;

namespace Quaretix.InShop.Utils
{
    public static class DayHelper
    {
        /// <summary>
        /// Fixed holidays as two-digit day.month pairs joined by '|'. IsHolidayDay matches them by
        /// substring search, so every entry must keep exactly this form.
        /// </summary>
        private static string publicHolidays = "01.01|01.05|08.05|05.07|06.07|28.09|28.10|17.11|24.12|25.12|26.12";

        /// <summary>
        /// Returns true on Saturday and Sunday and false otherwise. IsWorkDay treats a true result
        /// as a non-working day.
        /// </summary>
        public static bool IsWeekDay(DateTime Date)
        {
            return Date.DayOfWeek == DayOfWeek.Sunday || Date.DayOfWeek == DayOfWeek.Saturday;
        }

        public static bool IsHolidayDay(DateTime Date)
        {
            bool res = false;
            // The '.' is a literal in a custom format string, so the key is dd.MM under any
            // culture and matches the list format.
            string refDate = Date.ToString(@"dd.MM"); //slash bug

            // Easter is computed only when the fixed list has no match. The assignment inside the
            // condition keeps the list result for the return.
            if (!(res = publicHolidays.IndexOf(refDate) > -1))
            {
                DateTime monday = EasterMondayOf(Date.Year);
                // Easter Monday and the Friday three days before it. For 2024 Easter Sunday is
                // March 31, so April 1 and March 29 match.
                res =
                    monday.Date == Date.Date
                    ||
                    monday.Date.AddDays(-3).Date == Date.Date;
            }
            return res;
        }

        public static bool IsWorkDay(DateTime Date)
        {
            bool res = true;
            if (IsWeekDay(Date)) res = false;
            else if (IsHolidayDay(Date)) res = false;
            return res;
        }

        public static DateTime GetWorkDay(DateTime currentDate, int AddingDays)
        {
            DateTime newDate = currentDate;
            // A zero or negative count returns the start date if it is a work day, else the next
            // work day after it.
            if (AddingDays <= 0) newDate = GetNearestWorkDayWithCurrent(currentDate);
            else
            {

                // jde o index, takze pro addDays = 1
                // aktuální den + 1 => 1, ale v případě 
                // aktualni + 3 = vystup musi byt 29. 7. ≆ 4
                // takze
                while (AddingDays > 0)
                {
                    // The start day is never counted: each step moves one day and only work days
                    // reduce the count. So Friday plus 1 gives Monday when no holiday intervenes.
                    newDate = newDate.AddDays(1);
                    if (IsWorkDay(newDate))
                    {
                        AddingDays--;
                    }
                }
            }
            // pro index 0 se kontroluje pouze nasledujici working day
            return newDate;
        }

        public static DateTime GetWorkDayBefore(DateTime currentDate, int workingdaysCount)
        {
            DateTime newDate = currentDate;
            // A zero or negative count still searches forward, so the result can be later than
            // currentDate.
            if (workingdaysCount <= 0) newDate = GetNearestWorkDayWithCurrent(currentDate);
            else
            {

                // jde o index, takze pro addDays = 1
                // aktuální den + 1 => 1, ale v případě 
                // aktualni + 3 = vystup musi byt 29. 7. ≆ 4
                // takze
                while (workingdaysCount > 0)
                {
                    newDate = newDate.AddDays(-1);
                    if (IsWorkDay(newDate))
                    {
                        workingdaysCount--;
                    }
                }
            }
            // pro index 0 se kontroluje pouze nasledujici working day
            return newDate;
        }

        public static DateTime GetNearestWorkDayWithCurrent(DateTime currentDate)
        {
            while (!IsWorkDay(currentDate))
            {
                currentDate = currentDate.AddDays(1);
            }
            return currentDate;
        }


        public static DateTime EasterSundayOf(int YearToCheck)
        {


            // Gregorian Easter in integer arithmetic. For 2024, a=10, i=4, l=5 and m=0, so
            // i+l-7m+114 is 123, giving month 123/31 = 3 and day 1+123%31 = 31.
            int year = YearToCheck;
            int a = year % 19;
            int b = year / 100;
            int c = year % 100;
            int e = b / 4;
            int f = b % 4;
            int g = (b + 8) / 25;
            int h = (b - g + 1) / 3;
            int i = (19 * a + b - e - h + 15) % 30;
            int j = c / 4;
            int k = c % 4;
            int l = (32 + 2 * f + 2 * j - i - k) % 7;
            int m = (a + 11 * i + 22 * l) / 451;
            int month = (i + l - 7 * m + 114) / 31;
            int day = 1 + (i + l - 7 * m + 114) % 31;



            return new DateTime(YearToCheck, month, day);

        }

        public static DateTime EasterMondayOf(int YearToCheck)
        {
            return EasterSundayOf(YearToCheck).AddDays(1);
        }

        public static int GetWorkDaysCount(DateTime first, DateTime last)
        {
            // Swapping reversed arguments makes the count order-independent and never negative.
            if (first > last) return GetWorkDaysCount(last, first);
            else
            {
                int count = 0;
                // Counts the half-open range from first up to but not including last, and the
                // DateTime values are compared including their time parts.
                for (DateTime d = first; d < last; d = d.AddDays(1))
                {
                    if (IsWorkDay(d)) count++;
                }
                return count;
            }
        }
    }
}
