/*
 * Tests whether two time ranges overlap; ranges that merely touch, one ending as the other starts,
 * don't.
 */
using System;

namespace ObdaLin.Base
{
    public static class DateTimeEx
    {
        public static bool IntervalsHaveIntersection(DateTime from1, DateTime to1,
                                                     DateTime from2, DateTime to2)
        {
            return (from1 <= from2 && to1 > from2) || from1 >= from2 && from1 < to2;
        }
    }
}
