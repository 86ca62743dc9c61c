/*
 * Checks WorkingDays and the Czech DayHelper against real calendars: next and previous working
 * days, working-day counts, holiday sets chosen by country code, and the settings line that
 * overrides a country's rules. In December 2024 the 20th and 27th are Fridays and the 23rd is a
 * Monday, which several expectations rely on.
 */
using System;
using Xunit;

namespace Quaretix.InShop.Utils.Tests
{
    public class CalendarTests
    {
        static DateTime D(int year, int month, int day) => new DateTime(year, month, day);

        [Fact]
        public void TellsWorkingDaysByCountry()
        {
            var cz = new WorkingDays("CZ");
            // The expected Friday 27 December means the 24th to the 26th are not working days for
            // CZ.
            Assert.Equal(D(2024, 12, 27), cz.GetWorkDay(D(2024, 12, 23), 1));
            Assert.Equal(D(2024, 12, 23), cz.GetWorkDayBefore(D(2024, 12, 27), 1));
            // The later date may come first here. Of Friday 20, Monday 23 and Friday 27, only two
            // are counted, so one end of the range is left out.
            Assert.Equal(2, cz.GetWorkDaysCount(D(2024, 12, 27), D(2024, 12, 20)));
        }

        [Fact]
        public void CountryCodesChooseHolidays()
        {
            // In 2024 Good Friday is 29 March, Easter Monday 1 April, Ascension 9 May, Whit Monday
            // 20 May and Corpus Christi 30 May.
            DateTime goodFriday = D(2024, 3, 29), whitMonday = D(2024, 5, 20), corpusChristi = D(2024, 5, 30);
            // A two-letter code, a lower-case three-letter code, an empty string and null are all
            // expected to give the Czech calendar.
            foreach (string code in new[] { "CZ", "cze", "", null })
            {
                var cz = new WorkingDays(code);
                Assert.False(cz.IsWorkDay(D(2024, 7, 5)));
                Assert.False(cz.IsWorkDay(goodFriday));
                Assert.False(cz.IsWorkDay(D(2024, 4, 1)));
                Assert.True(cz.IsWorkDay(whitMonday));
            }
            Assert.False(new WorkingDays("SVK").IsWorkDay(D(2024, 8, 29)));
            Assert.True(new WorkingDays("SK").IsWorkDay(D(2024, 7, 8)));
            Assert.True(new WorkingDays("PL").IsWorkDay(goodFriday));
            Assert.False(new WorkingDays("POL").IsWorkDay(corpusChristi));
            Assert.False(new WorkingDays("PL").IsWorkDay(D(2024, 5, 3)));
            Assert.False(new WorkingDays("DEU").IsWorkDay(D(2024, 10, 3)));
            Assert.True(new WorkingDays("DE").IsWorkDay(corpusChristi));
            Assert.False(new WorkingDays("DE").IsWorkDay(whitMonday));
            Assert.False(new WorkingDays("DE").IsWorkDay(D(2024, 5, 9)));
            Assert.False(new WorkingDays("AU").IsWorkDay(D(2024, 5, 9)));
            Assert.False(new WorkingDays("AUT").IsWorkDay(whitMonday));
            Assert.False(new WorkingDays("AU").IsWorkDay(D(2023, 10, 26)));
            Assert.True(new WorkingDays("AU").IsWorkDay(goodFriday));
            Assert.False(new WorkingDays("HUN").IsWorkDay(D(2024, 3, 15)));
            Assert.False(new WorkingDays("HU").IsWorkDay(whitMonday));
            Assert.True(new WorkingDays("HU").IsWorkDay(corpusChristi));
            // An unrecognised code is still expected to treat Monday 28 October as a holiday.
            Assert.False(new WorkingDays("XX").IsWorkDay(D(2024, 10, 28)));
        }

        [Fact]
        public void SettingsLineOverridesTheCountry()
        {
            // Holidays are given as day.month, so "4.6" is 4 June. The list replaces the country's
            // fixed-date holidays, since German 3 October is expected to be a working day.
            // Switches accept 1/0 and true/false.
            var custom = new WorkingDays("DE", new[] { D(2024, 6, 14) },
                "holidays=4.6,2.7;workingsaturday=1;whitemonday=0;easternmonday=false;corpuschristy=true;ascension=1");

            Assert.Empty(custom.Errors);
            Assert.False(custom.IsWorkDay(D(2024, 6, 4)));
            Assert.False(custom.IsWorkDay(D(2024, 7, 2)));
            Assert.True(custom.IsWorkDay(D(2024, 10, 3)));
            // Dates passed in the array are extra holidays. With Saturday work on, Friday 14 June
            // is off, Saturday 15 June is worked and Sunday 16 June stays off.
            Assert.False(custom.IsWorkDay(D(2024, 6, 14)));
            Assert.True(custom.IsWorkDay(D(2024, 6, 15)));
            Assert.False(custom.IsWorkDay(D(2024, 6, 16)));
            Assert.True(custom.IsWorkDay(D(2024, 5, 20)));
            Assert.True(custom.IsWorkDay(D(2024, 4, 1)));
            Assert.False(custom.IsWorkDay(D(2024, 3, 29)));
            Assert.False(custom.IsWorkDay(D(2024, 5, 30)));
            Assert.False(custom.IsWorkDay(D(2024, 5, 9)));
            Assert.True(custom.IsWorkDay(D(2024, 5, 10)));

            // Month/day with a slash and a pipe between dates also parse. The list replaces Czech
            // Christmas Eve, and easternfriday=0 makes Good Friday a working day.
            var us = new WorkingDays("CZ", null, "holidays=7/4|12/25;easternfriday=0");
            Assert.False(us.IsWorkDay(D(2024, 7, 4)));
            Assert.False(us.IsWorkDay(D(2024, 12, 25)));
            Assert.True(us.IsWorkDay(D(2024, 12, 24)));
            Assert.True(us.IsWorkDay(D(2024, 3, 29)));
        }

        [Fact]
        public void OrthodoxEasterAndWeekdaysInMonths()
        {
            var orthodox = new WorkingDays("CZ", null, "orthodoxeastern=1");
            // With orthodox Easter, Monday 6 May is the holiday and the western Easter Monday, 1
            // April, is not.
            Assert.Equal(D(2024, 5, 5), orthodox.EasterSundayOf(2024));
            Assert.Equal(D(2024, 5, 6), orthodox.EasterMondayOf(2024));
            Assert.False(orthodox.IsWorkDay(D(2024, 5, 6)));
            Assert.True(orthodox.IsWorkDay(D(2024, 4, 1)));
            Assert.Equal(D(2024, 3, 31), WorkingDays.WestEasterSundayOf(2024));
            Assert.Equal(D(2025, 4, 20), WorkingDays.OrthodoxEasterSundayOf(2025));

            // Months are given by number or by name in any case, separated by commas, with weekday
            // rules split by | or a space. November 2024 starts on a Friday, so its last Thursday
            // is the 28th and its second Monday the 11th. January starts on a Monday, so its first
            // Friday is the 5th and its third Tuesday the 16th.
            var thanksgiving = new WorkingDays("CZ", null, "holidayweekdaysinmonths=11:LAST-THURSDAY|SECOND-MONDAY,jan:FIRST-friday third-tuesday");
            Assert.Empty(thanksgiving.Errors);
            Assert.False(thanksgiving.IsWorkDay(D(2024, 11, 28)));
            Assert.True(thanksgiving.IsWorkDay(D(2024, 11, 21)));
            Assert.False(thanksgiving.IsWorkDay(D(2024, 11, 11)));
            Assert.True(thanksgiving.IsWorkDay(D(2024, 11, 4)));
            Assert.False(thanksgiving.IsWorkDay(D(2024, 1, 5)));
            Assert.False(thanksgiving.IsWorkDay(D(2024, 1, 16)));
            Assert.True(thanksgiving.IsWorkDay(D(2024, 1, 9)));

            var bad = new WorkingDays("CZ", null, "holidayweekdaysinmonths=smarch:FIRST-MONDAY;workingsaturday=1");
            // An unknown month name gives one error that names it, and the settings after it still
            // apply.
            Assert.Single(bad.Errors);
            Assert.Contains("smarch", bad.Errors[0].Message);
            Assert.True(bad.IsSaturdayWorkingDay);
        }

        [Fact]
        public void NearestWorkDaysAndCounts()
        {
            var cz = new WorkingDays("CZ");
            // With zero days a non-working date moves to the nearest working day: forward for
            // GetWorkDay and backward for GetWorkDayBefore.
            Assert.Equal(D(2024, 12, 27), cz.GetWorkDay(D(2024, 12, 24), 0));
            Assert.Equal(D(2024, 12, 23), cz.GetWorkDayBefore(D(2024, 12, 26), 0));
            Assert.Equal(D(2024, 12, 27), cz.GetNearestWorkDayAfterOrCurrent(D(2024, 12, 24)));
            Assert.Equal(D(2024, 12, 20), cz.GetNearestWorkDayAfterOrCurrent(D(2024, 12, 20)));
            Assert.Equal(D(2024, 12, 20), cz.GetNearestWorkDayBeforeOrCurrent(D(2024, 12, 22)));
            Assert.Equal(D(2025, 1, 2), cz.GetWorkDay(D(2024, 12, 27), 3));
            Assert.Equal(0, cz.GetWorkDaysCount(D(2024, 12, 21), D(2024, 12, 21)));
            Assert.Equal(5, cz.GetWorkDaysCount(new DateTime(2024, 12, 2, 10, 0, 0), D(2024, 12, 9)));
            Assert.True(cz.IsWeekendDay(D(2024, 12, 21)));
            Assert.True(cz.IsHolidayDay(D(2024, 12, 24)));
        }

        [Fact]
        public void CzechDayHelper()
        {
            Assert.False(DayHelper.IsWorkDay(D(2024, 3, 29)));
            Assert.False(DayHelper.IsWorkDay(D(2024, 4, 1)));
            Assert.False(DayHelper.IsWorkDay(D(2024, 10, 28)));
            Assert.True(DayHelper.IsWorkDay(D(2024, 10, 29)));
            Assert.True(DayHelper.IsWeekDay(D(2024, 10, 27)));
            Assert.True(DayHelper.IsHolidayDay(D(2024, 5, 8)));
            Assert.Equal(D(2024, 12, 27), DayHelper.GetWorkDay(D(2024, 12, 23), 1));
            Assert.Equal(D(2024, 12, 27), DayHelper.GetWorkDay(D(2024, 12, 24), 0));
            Assert.Equal(D(2024, 12, 20), DayHelper.GetWorkDayBefore(D(2024, 12, 23), 1));
            // Unlike WorkingDays, DayHelper's GetWorkDayBefore with zero days is expected to move
            // forward, from Wednesday the 25th to Friday the 27th.
            Assert.Equal(D(2024, 12, 27), DayHelper.GetWorkDayBefore(D(2024, 12, 25), 0));
            Assert.Equal(D(2024, 12, 30), DayHelper.GetNearestWorkDayWithCurrent(D(2024, 12, 28)));
            Assert.Equal(D(2025, 4, 21), DayHelper.EasterMondayOf(2025));
            Assert.Equal(2, DayHelper.GetWorkDaysCount(D(2024, 12, 27), D(2024, 12, 20)));
        }
    }
}
