/*
 * Per-instance working-day calendar. The constructor picks fixed-date holidays and movable-feast
 * flags from a country code, then lets a ';'-separated settings line override them, collecting
 * parse failures in Errors. IsHolidayDay checks, in order: the fixed day.month list, the explicit
 * free dates, feasts at fixed offsets from Western or Orthodox Easter Monday, and weekday-in-month
 * rules. IsWorkDay adds the weekend test, and the stepping and counting methods all rely on
 * IsWorkDay, so every setting affects them.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Quaretix.InShop.Utils
{
    /// <summary>
    /// Vypocet platnosti dne podle pracovních dnů a nutné délky dostupnosti skladem
    /// </summary>
    public class WorkingDays
    {
        /// <summary>
        /// volné dny v roce 07.05.2024
        /// </summary>
        private DateTime[] _FreeDays;

        /// <summary>
        /// Each list holds two-digit day.month keys joined by '|'. The constructor copies one into
        /// _Holidays according to the country code.
        /// </summary>
        private const string publicHolidaysCZ = "01.01|01.05|08.05|05.07|06.07|28.09|28.10|17.11|24.12|25.12|26.12";

        private const string publicHolidaysSK = "01.01|06.01|01.05|05.07|29.08|01.11|24.12|25.12|26.12";

        private const string publicHolidaysPL = "01.01|06.01|01.05|03.05|15.08|01.11|11.11|24.12|25.12|26.12";

        private const string publicHolidaysDE = "01.01|01.05|03.10|31.10|01.11|18.11|24.12|25.12|26.12";

        private const string publicHolidaysAU = "01.01|06.01|01.05|15.08|26.10|01.11|08.12|25.12|26.12";

        // Hungary: 1.1., 2.1.?, 15.3., 1.5., 20s.8., 21s.8.?, 23.10., 1.11.?, 24.12., 25.12., 26.12.
        private const string publicHolidaysHU = "01.01|02.01|15.03|01.05|20.08|21.08|23.10|01.11|24.12|25.12|26.12";

        /// <summary>
        /// Active fixed-date list, initially the same string as publicHolidaysCZ, so an
        /// unrecognised country code keeps it. The holidays setting replaces it.
        /// </summary>
        private string _Holidays = "01.01|01.05|08.05|05.07|06.07|28.09|28.10|17.11|24.12|25.12|26.12";

        /// <summary>
        /// 07.05.2024, když je podle UI Is EasterFriday, tak se vypustí...  a tento bool se použije pouze pro rozhodování jestli je v přiřazeném kalendáři ... Easter Monday free
        /// 
        /// a když není ani Is EasterFriday ani Is EasterMonday nastavené v UI, tak se to bere podle countryCode
        /// </summary>
        private bool _IsEasternMondayFree = true;

        /// <summary>
        /// Easter Monday and the Friday before it default to free, and the other three movable
        /// feasts to not free. The country switch and the settings line can change them; the
        /// country switch never sets Easter Monday.
        /// </summary>
        private bool _IsEasternFridayFree = true;

        private bool _IsWhiteMondayFree = false;

        private bool _IsCorpusChristyFree = false;

        private bool _IsAscensionDayFree = false;

        /// <summary>
        /// Weekday-in-month rules such as the first Wednesday of a month. The list stays empty
        /// unless the holidayweekdaysinmonths setting is given.
        /// </summary>
        private List<WeekdayInMonth> _holidayWeekdaysInMonths = new List<WeekdayInMonth>();

        /// <summary>
        /// When true, Saturday counts as a normal day in IsWeekendDay; Sunday never does.
        /// </summary>
        public bool IsSaturdayWorkingDay { get; set; } = false;

        /// <summary>
        /// Makes EasterSundayOf use the Orthodox computation, which moves every Easter-relative
        /// feast.
        /// </summary>
        public bool IsOrthodoxEastern { get; set; } = false;

        /// <summary>
        /// 07.05.2024
        /// </summary>
        public bool IsEasternMondayFree
        {
            get { return _IsEasternMondayFree; }
            set { _IsEasternMondayFree = value; }
        }

        /// <summary>
        /// 07.05.2024
        /// </summary>
        public bool IsEasternFridayFree
        {
            get { return _IsEasternFridayFree; }
            set { _IsEasternFridayFree = value; }
        }

        /// <summary>
        /// 1-1-2026
        /// </summary>
        public bool IsWhiteMondayFree
        {
            get { return _IsWhiteMondayFree; }
            set { _IsWhiteMondayFree = value; }
        }

        /// <summary>
        /// 1-1-2026
        /// </summary>
        public bool IsCorpusChristyFree
        {
            get { return _IsCorpusChristyFree; }
            set { _IsCorpusChristyFree = value; }
        }

        /// <summary>
        /// 13.05.2024
        /// </summary>
        public bool IsAscensionDayFree
        {
            get { return _IsAscensionDayFree; }
            set { _IsAscensionDayFree = value; }
        }

        /// <summary>
        /// Constructor with the country code defaults only
        /// </summary>
        /// <param name="countryCode"></param>

        public WorkingDays(string countryCode) : this(countryCode, null, null) { }

        /// <summary>
        /// Exceptions caught while reading individual settings. A failing key is recorded here and
        /// the remaining keys are still applied.
        /// </summary>
        public List<Exception> Errors = new List<Exception>();
        /// <summary>
        /// Constructor - holidays by country code, optionally overridden by a settings line
        /// </summary>
        /// <param name="countryCode">country code specified by settings</param>
        /// <param name="freeDays">additional free days</param>
        /// <param name="setting">settings line with holidays and free days options</param>
        public WorkingDays(string countryCode, DateTime[] freeDays, string setting)
        {
            // A null or empty code falls back to CZ. Codes are matched case-insensitively as two-
            // or three-letter forms, and an unrecognised code leaves all defaults as they are.
            if (string.IsNullOrEmpty(countryCode)) countryCode = "CZ";
            // May be null, in which case IsHolidayDay skips the free-date lookup.
            _FreeDays = freeDays;
            switch (countryCode.ToUpper())
            {
                case "CZ":
                case "CZE":
                    _Holidays = WorkingDays.publicHolidaysCZ;
                    _IsEasternFridayFree = true;
                    break;
                case "SK":
                case "SVK":
                    _Holidays = WorkingDays.publicHolidaysSK;
                    _IsEasternFridayFree = true;
                    break;
                case "PL":
                case "POL":
                    _Holidays = WorkingDays.publicHolidaysPL;
                    _IsEasternFridayFree = false;
                    _IsCorpusChristyFree = true;
                    break;
                case "DE":
                case "DEU":
                    _Holidays = WorkingDays.publicHolidaysDE;
                    _IsEasternFridayFree = true;
                    _IsWhiteMondayFree = true;
                    _IsAscensionDayFree = true;
                    break;
                case "AU":
                case "AUT":
                    _Holidays = publicHolidaysAU;
                    _IsEasternFridayFree = false;
                    _IsWhiteMondayFree = true;
                    _IsCorpusChristyFree = true;
                    _IsAscensionDayFree = true;
                    break;
                case "HU":
                case "HUN":
                    _Holidays = publicHolidaysHU;
                    _IsEasternFridayFree = true;
                    _IsWhiteMondayFree = true;
                    _IsCorpusChristyFree = false;
                    break;
            }
            // Runs after the country switch so that any setting overrides the country defaults.
            ReadSetting(setting, false); // 27.09.2024
        }

        private void ReadSetting(string setting, bool onlyHolidays)
        {
            // A null or empty setting leaves the country defaults untouched.
            if (string.IsNullOrEmpty(setting)) return;
            Dictionary<string, string> pairs = StaticFunctions.SplitLineToDictionary(setting, ';');
            // In this mode only the holidays key is read, and a parse failure is not caught here.
            if (onlyHolidays)
            {
                if (pairs.ContainsKey("holidays"))
                {
                    string _hl = pairs["holidays"];
                    _Holidays = parseFixedDateHolidays(_hl);
                }
            }
            else
            {
                foreach (string k in pairs.Keys)
                {
                    string v = pairs[k];
                    try
                    {
                        // Keys are compared lower-cased, several have short aliases, and unknown
                        // keys are ignored. Each flag's current value is passed to ConvertToBool
                        // as its fallback.
                        switch (k.ToLower())
                        {
                            case "holidays":
                                _Holidays = parseFixedDateHolidays(v);
                                break;
                            case "orthodoxeastern":
                                IsOrthodoxEastern = StaticFunctions.ConvertToBool(v, IsOrthodoxEastern);
                                break;
                            case "corpuschristy":
                                IsCorpusChristyFree = StaticFunctions.ConvertToBool(v, IsCorpusChristyFree);
                                break;
                            case "whitemonday":
                            case "whitemon":
                                IsWhiteMondayFree = StaticFunctions.ConvertToBool(v, IsWhiteMondayFree);
                                break;
                            case "easternmonday":
                            case "easternmon":
                                IsEasternMondayFree = StaticFunctions.ConvertToBool(v, IsEasternMondayFree);
                                break;
                            case "easternfriday":
                            case "easternfri":
                                IsEasternFridayFree = StaticFunctions.ConvertToBool(v, IsEasternFridayFree);
                                break;
                            case "ascensionday":
                            case "ascension":
                                IsAscensionDayFree = StaticFunctions.ConvertToBool(v, IsAscensionDayFree);
                                break;
                            case "workingsaturday":
                            case "workingsat":
                                IsSaturdayWorkingDay = StaticFunctions.ConvertToBool(v, IsSaturdayWorkingDay);
                                break;
                            case "holidayweekdaysinmonths":
                                // The parsed list replaces any earlier rules rather than adding to
                                // them.
                                _holidayWeekdaysInMonths = parseHolidayWeekdaysInMonths(v);
                                break;
                        }
                    }
                    catch (Exception exc)
                    {
                        Errors.Add(new Exception($"Error parsing setting: {k}={v}, Message: {exc.Message}", exc));
                    }
                }
            }
        }

        private string parseFixedDateHolidays(string holidays)
        {
            char delim = '.';
            bool firstDayThenMonth = true;
            // Any '/' in the text switches the whole line to month/day order with '/' as the
            // delimiter; otherwise every entry is read as day.month.
            if (holidays.Contains("/"))
            {
                delim = '/';
                firstDayThenMonth = false;
            }
            // Entries may be separated by ',' or '|', and empty entries are dropped.
            string[] dd = holidays.Split(new char[]{',', '|' }, StringSplitOptions.RemoveEmptyEntries) ;
            List<string> list = new List<string>();
            foreach (string sd in dd)
            {
                string sday = "";
                string smonth = "";
                int idx = sd.IndexOf(delim);
                // An entry without the delimiter gives idx -1, so Substring throws. ReadSetting
                // then records the error and keeps the previous list.
                sday = sd.Substring(0, idx);
                smonth = sd.Substring(idx + 1);
                // A third part such as a year is cut off, so d.m.yyyy entries keep only day and
                // month.
                if (smonth.IndexOf(delim) != -1)
                {
                    int x = smonth.IndexOf(delim);
                    smonth = smonth.Substring(0, x);
                }
                sday = sday.Trim();
                smonth = smonth.Trim();
                // Single digits are zero-padded so the keys match the dd.MM strings that
                // IsHolidayDay searches for.
                if (sday.Length == 1) sday = "0" + sday;
                if (smonth.Length == 1) smonth = "0" + smonth;
                string dayFirst, monthLast;
                if (firstDayThenMonth)
                {
                    dayFirst = sday;
                    monthLast = smonth;
                }
                else
                {
                    // In month/day input sday holds the month, so the parts are swapped. "12/24,
                    // 1/1" yields "24.12|01.01".
                    dayFirst = smonth;
                    monthLast = sday;
                }
                string r = dayFirst + "." + monthLast;
                list.Add(r);
            }
            return string.Join("|", list);
        }

        private List<WeekdayInMonth> parseHolidayWeekdaysInMonths(string line)
        {
            List<WeekdayInMonth> rv = new List<WeekdayInMonth>();
            // Rules are split on ',', '|' or space, so a single rule cannot contain spaces.
            string[] weekdayInMonthLines = line.Split(new char[] { ',', '|', ' ' }, StringSplitOptions.RemoveEmptyEntries);
            // month carries over between entries: "7:FIRST-WEDNESDAY|LAST-FRIDAY" applies both
            // rules to month 7. Entries before any month use january.
            string month = "january";
            foreach (string weekdayInMonthLine in weekdayInMonthLines)
            {
                string weekPosDayOfWeek = weekdayInMonthLine;
                // format: month:position-weekday, e.g. 7:FIRST-WEDNESDAY; without a month the previous one (initially january) is used
                if (weekdayInMonthLine.Contains(":"))
                {
                    string[] parts = StaticFunctions.SplitNameValue(weekdayInMonthLine, ':');
                    month = parts[0];
                    weekPosDayOfWeek = parts[1];
                }
                // An unknown month name throws FormatException, which aborts the whole list;
                // ReadSetting records it and keeps the previous rules.
                int iMonth = getMonthNumber(month);
                string wd = weekPosDayOfWeek;
                WeekdayInMonth wm = new WeekdayInMonth(iMonth, wd);
                rv.Add(wm);
            }
            
            return rv;
        }

        private int getMonthNumber(string monthName)
        {
            // Czech and English names, their abbreviations and plain numbers are matched
            // lower-cased. Only "1" to "12" without a leading zero are accepted, so "07" throws.
            switch (monthName.ToLower())
            {
                case "leden":
                case "jan":
                case "january":
                case "1": return 1;

                case "únor":
                case "unor":
                case "feb":
                case "february":
                case "2": return 2;

                case "březen":
                case "bře":
                case "brezen":
                case "bre":
                case "mar":
                case "march":
                case "3": return 3;

                case "duben":
                case "dub":
                case "apr":
                case "april":
                case "4": return 4;

                case "květen":
                case "kvě":
                case "kveten":
                case "kve":
                case "may":
                case "5": return 5;

                case "červen":
                case "cerven":
                case "jun":
                case "june":
                case "6": return 6;

                case "červenec":
                case "cervenec":
                case "cervec":
                case "jul":
                case "july":
                case "7": return 7;

                case "srpen":
                case "srp":
                case "august":
                case "aug":
                case "8" : return 8;

                case "září":
                case "zari":
                case "zar":
                case "september":
                case "sep" :
                case "9": return 9;

                case "říjen":
                case "rijen":
                case "october":
                case "oct":
                case "10" : return 10;

                case "listopad":
                case "list":
                case "november":
                case "nov":
                case "11": return 11;

                case "prosinec":
                case "pros":
                case "december":
                case "dec":
                case "12": return 12;
            }
            throw new FormatException($"Invalid month name: {monthName}");
        }
        
        public bool IsWeekendDay(DateTime Date)
        {
            // Sunday is always a weekend day; Saturday is one only while IsSaturdayWorkingDay is
            // false.
            return Date.DayOfWeek == DayOfWeek.Sunday || (Date.DayOfWeek == DayOfWeek.Saturday && !IsSaturdayWorkingDay);
        }

        public bool IsHolidayDay(DateTime Date)
        {
            // The '.' is a literal in the custom format, so the key is dd.MM under any culture and
            // matches the parsed lists.
            string refDate = Date.ToString(@"dd.MM"); //slash bug
            bool res = _Holidays.IndexOf(refDate) > -1;

            if (!res && _FreeDays != null)
            {
                // Array.IndexOf compares full DateTime values, so a free date stored with a time
                // of day never matches.
                res = Array.IndexOf<DateTime>(_FreeDays, Date.Date) >= 0;
            }
            // Easter is computed only when some movable feast is enabled and no earlier check
            // matched.
            if (!res && (_IsEasternMondayFree || _IsEasternFridayFree || _IsWhiteMondayFree || _IsCorpusChristyFree || _IsAscensionDayFree))
            {
                // Offsets from Easter Monday are -3 for Friday, +38 for Ascension, +49 for Whit
                // Monday and +59 for Corpus Christi. For Western 2024, Easter Monday is April 1,
                // giving March 29, May 9, May 20 and May 30.
                DateTime easternMon = EasterMondayOf(Date.Year);
                bool isEasterMonday = easternMon.Date == Date.Date;
                bool isEasterFriday = easternMon.Date.AddDays(-3).Date == Date.Date;
                bool isWhiteMonday = easternMon.Date.AddDays(49).Date == Date.Date;
                bool isCorpusChristy = easternMon.Date.AddDays(59).Date == Date.Date;
                bool isAscensionDay = easternMon.Date.AddDays(38).Date == Date.Date;
                res = isEasterMonday && _IsEasternMondayFree || isEasterFriday && _IsEasternFridayFree || isWhiteMonday && IsWhiteMondayFree || isCorpusChristy && IsCorpusChristyFree || isAscensionDay && IsAscensionDayFree;
            }
            // Weekday-in-month rules are checked last and only when nothing else matched.
            if (!res && _holidayWeekdaysInMonths != null)
            {
                foreach (WeekdayInMonth whm in _holidayWeekdaysInMonths)
                {
                    if (whm.IsThisDay(Date)) return true;
                }
            }
            return res;
        }

        public bool IsWorkDay(DateTime Date)
        {
            bool res = true;
            if (IsWeekendDay(Date)) res = false;
            else if (IsHolidayDay(Date)) res = false;
            return res;
        }

        public DateTime GetWorkDay(DateTime currentDate, int addWorkingDays)
        {
            DateTime newDate = currentDate;
            // A zero or negative count returns the start date if it is a work day, else the next
            // work day after it.
            if (addWorkingDays <= 0) newDate = GetNearestWorkDayAfterOrCurrent(currentDate);
            else
            {
                // jde o index, takze pro addDays = 1
                // aktuální den + 1 => 1, ale v případě 
                // aktualni + 3 = vystup musi byt 29. 7. ≆ 4
                // takze
                while (addWorkingDays > 0)
                {
                    // The start day is never counted. With CZ defaults, the Thursday before Easter
                    // plus 1 skips the free Friday, the weekend and Easter Monday, and returns
                    // Tuesday.
                    newDate = newDate.AddDays(1);
                    if (IsWorkDay(newDate))
                    {
                        addWorkingDays--;
                    }
                }
            }
            // pro index 0 se kontroluje pouze nasledujici working day
            return newDate;
        }

        public DateTime GetWorkDayBefore(DateTime currentDate, int workingdaysCount)
        {
            DateTime newDate = currentDate;
            // A zero or negative count returns the start date if it is a work day, else the
            // nearest work day before it.
            if (workingdaysCount <= 0) newDate = GetNearestWorkDayBeforeOrCurrent(currentDate);
            else
            {
                // jde o index, takze pro addDays = 1
                // aktuální den + 1 => 1, ale v případě 
                // aktualni + 3 = vystup musi byt 29. 7. ≆ 4
                // takze
                while (workingdaysCount > 0)
                {
                    // Mirrors GetWorkDay backwards. With CZ defaults, one work day before the
                    // Tuesday after Easter skips Monday, the weekend and Friday, and returns
                    // Thursday.
                    newDate = newDate.AddDays(-1);
                    if (IsWorkDay(newDate))
                    {
                        workingdaysCount--;
                    }
                }
            }
            // pro index 0 se kontroluje pouze predchazejici working day
            return newDate;
        }

        public DateTime GetNearestWorkDayAfterOrCurrent(DateTime currentDate)
        {
            // Returns currentDate unchanged when it is already a work day.
            while (!IsWorkDay(currentDate))
            {
                currentDate = currentDate.AddDays(1);
            }
            return currentDate;
        }

        public DateTime GetNearestWorkDayBeforeOrCurrent(DateTime currentDate)
        {
            // Returns currentDate unchanged when it is already a work day.
            while (!IsWorkDay(currentDate))
            {
                currentDate = currentDate.AddDays(-1);
            }
            return currentDate;
        }


        /// <summary>
        /// Calculate orthodox or western easter 
        /// </summary>
        /// <param name="YearToCheck"></param>
        /// <returns></returns>
        public DateTime EasterSundayOf(int YearToCheck)
        {
            // This choice feeds EasterMondayOf and so moves every Easter-relative feast in
            // IsHolidayDay.
            if (IsOrthodoxEastern)
                return OrthodoxEasterSundayOf(YearToCheck);
            return WestEasterSundayOf(YearToCheck);
        }

        /// <summary>
        /// internat. - RC kalkulace - https://cs.wikipedia.org/wiki/Gaussův_algoritmus
        /// </summary>
        /// <param name="YearToCheck"></param>
        /// <returns></returns>
        public static  DateTime WestEasterSundayOf(int YearToCheck)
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

        /// <summary>
        /// int.
        /// https://cs.wikipedia.org/wiki/Pravoslavná_neděle
        /// </summary>
        /// <param name="Year"></param>
        /// <returns></returns>
        public static DateTime OrthodoxEasterSundayOf(int Year)
        {
            // https://cs.wikipedia.org/wiki/Pravoslavná_neděle
            int M = 15;
            // M=15 and N=6 are fixed Julian-calendar constants. For 2024, A=10, B=0, C=1,
            // D=205%30=25 and E=160%7=6.
            int N = 6;
            int A = Year % 19;
            int B = Year % 4;
            int C = Year % 7;
            int D = (19 * A + M) % 30;
            int E = (2 * B + 4 * C + 6 * D + N) % 7;
            // Easter falls D+E days after March 22 in the Julian calendar. For 2024 that is March
            // 22 plus 6+25+13 days, which is May 5.
            DateTime march22 = new DateTime(Year, 3, 22);
            // the Julian date is moved by 13 days to the Gregorian calendar (1900-2099)
            DateTime easter = march22.AddDays(E + D + 13);

            return easter;
        }

        public DateTime EasterMondayOf(int YearToCheck)
        {
            // Every Easter-relative feast in IsHolidayDay is an offset from this value.
            return EasterSundayOf(YearToCheck).AddDays(1);
        }

        public int GetWorkDaysCount(DateTime first, DateTime last)
        {
            // Compares dates only and swaps reversed arguments, so the result is never negative
            // and times of day are ignored.
            if (first.Date > last.Date) return GetWorkDaysCount(last, first);
            else
            {
                int count = 0;
                // Half-open range: first is counted and last is not. With CZ defaults, Easter
                // Monday to the following Monday gives 4.
                for (DateTime d = first.Date; d < last.Date; d = d.AddDays(1))
                {
                    if (IsWorkDay(d)) count++;
                }
                return count;
            }
        }

        /// <summary>
        /// One holiday rule: a weekday at a position within a given month, parsed from text such as
        /// FIRST-WEDNESDAY.
        /// </summary>
        private class WeekdayInMonth
        {
            public enum WeekInMonthPosition {  FIRST, SECOND, THIRD, LAST };

            /// <summary>
            /// FIRST is used when the text has no position. The constructor always sets DayOfWeek
            /// from the text.
            /// </summary>
            public WeekInMonthPosition WeekPosition { get; set; } = WeekInMonthPosition.FIRST;
            public DayOfWeek DayOfWeek { get; set; } = DayOfWeek.Monday;

            public WeekdayInMonth(int iMonth, string weekIndexDayName)
            {
                Month = iMonth;
                string dw = weekIndexDayName;
                
                // Without '-' the whole text is the day name and the position stays FIRST. With
                // '-', FIRST is passed as the fallback for the position part.
                if (weekIndexDayName.Contains("-"))
                {
                    int idx = weekIndexDayName.IndexOf('-');
                    string pos = weekIndexDayName.Substring(0, idx);
                    dw = weekIndexDayName.Substring(idx + 1 );
                    WeekPosition = StaticFunctions.ConvertTo<WeekInMonthPosition>(pos, WeekInMonthPosition.FIRST);
                }
                DayOfWeek = StaticFunctions.ConvertTo<DayOfWeek>(dw);
            }
            public int Month { get; private set; }
            public bool IsThisDay(DateTime date)
            {
                // Weekday and month must match before the position is tested, so a rule applies in
                // every year.
                if (date.DayOfWeek == DayOfWeek && Month == date.Month)
                {
                    switch (WeekPosition)
                    {
                        case WeekInMonthPosition.FIRST:
                            return IsNthWeekdayInMonth(date, 1);
                        case WeekInMonthPosition.SECOND:
                            return IsNthWeekdayInMonth(date, 2);
                        case WeekInMonthPosition.THIRD:
                            return IsNthWeekdayInMonth(date, 3);
                        case WeekInMonthPosition.LAST:
                            return IsLastWeekdayInMonth(date);
                    }
                }
                return false;
            }
            private static bool IsLastWeekdayInMonth(DateTime date)
            {
                DateTime firstDayOfMonth = new DateTime(date.Year, date.Month, 1);
                // lastSevenDays holds the month's last day. A date within the final seven days has
                // no later same weekday, so it is the last such weekday.
                DateTime lastSevenDays = firstDayOfMonth.AddMonths(1).AddDays(-1);
                DateTime dt = date.Date.AddDays(1);
                // May 2024 has 31 days, so only days after the 24th qualify. Friday the 31st is
                // the last Friday; Friday the 24th is not.
                if (date.Day > lastSevenDays.Day - 7)
                {
                    for (; dt <= lastSevenDays; dt = dt.AddDays(1))
                    {
                        if (dt.DayOfWeek == date.DayOfWeek)
                            return false;
                    }
                    return true;
                }
                return false;
            }
            private static bool IsNthWeekdayInMonth(DateTime date, int N)
            {
                DateTime firstDayOfMonth = new DateTime(date.Year, date.Month, 1);
                DateTime endDay = date.Date;
                DateTime d = firstDayOfMonth;
                int counter = 0;
                // Counts occurrences of the date's weekday from the 1st up to and including the
                // date. July 2024 starts on a Monday, so Wednesday the 3rd counts 1 and is FIRST.
                for (; d <= endDay; d = d.AddDays(1))
                {
                    if (d.DayOfWeek == date.DayOfWeek)
                        counter++;
                }
                bool res = counter == N;
                return res;
            }
        }
    }
}
