/*
 * Extension methods that read one column of the current DbDataReader row as a nullable value, by
 * ordinal or by column name. Each one reads the boxed value through the reader indexer, turns
 * DBNull into null and otherwise casts the object straight to the target type. Because that cast
 * unboxes, the stored type must match exactly: a column holding an int read with GInt64 throws
 * InvalidCastException rather than widening, and a string read as a number throws too. GTimes
 * reads a named column in the same way as the name overload of GDateTime.
 */
using System;
using System.Data.Common;

namespace FrameSDK.Services
{
    public static class DbDataReaderExtension
    {
        /// <summary>
        /// A database NULL gives null and a row holding the text abc gives abc, while a non-string
        /// value such as an int throws InvalidCastException.
        /// </summary>
        public static string? GString(this DbDataReader reader, int index)
        {
            var obj = reader[index];
            if (obj == DBNull.Value)
                return null;
            else
                return (string)obj;
        }

        /// <summary>
        /// Looks the column up by name through the reader indexer instead of by zero-based ordinal;
        /// the NULL handling and cast match the ordinal overload.
        /// </summary>
        public static string? GString(this DbDataReader reader, string index)
        {
            var obj = reader[index];
            if (obj == DBNull.Value)
                return null;
            else
                return (string)obj;
        }

        /// <summary>
        /// Suits a column whose provider value is short; a value 7 boxed as int fails the unboxing
        /// here even though it would fit.
        /// </summary>
        public static short? GInt16(this DbDataReader reader, int index)
        {
            var obj = reader[index];
            if (obj == DBNull.Value)
                return null;
            else
                return (short)obj;
        }

        public static short? GInt16(this DbDataReader reader, string index)
        {
            var obj = reader[index];
            if (obj == DBNull.Value)
                return null;
            else
                return (short)obj;
        }

        /// <summary>
        /// Needs a boxed int; a column returned as long or short throws here.
        /// </summary>
        public static int? GInt32(this DbDataReader reader, int index)
        {
            var obj = reader[index];
            if (obj == DBNull.Value)
                return null;
            else
                return (int)obj;
        }

        public static int? GInt32(this DbDataReader reader, string index)
        {
            var obj = reader[index];
            if (obj == DBNull.Value)
                return null;
            else
                return (int)obj;
        }

        /// <summary>
        /// Needs a boxed long; an int column must be read with GInt32 instead.
        /// </summary>
        public static long? GInt64(this DbDataReader reader, int index)
        {
            var obj = reader[index];
            if (obj == DBNull.Value)
                return null;
            else
                return (long)obj;
        }

        public static long? GInt64(this DbDataReader reader, string index)
        {
            var obj = reader[index];
            if (obj == DBNull.Value)
                return null;
            else
                return (long)obj;
        }

        /// <summary>
        /// Reads a double-precision column; a value boxed as float makes this cast throw, so
        /// GSingle is the reader for it.
        /// </summary>
        public static double? GDoulbe(this DbDataReader reader, int index)
        {
            var obj = reader[index];
            if (obj == DBNull.Value)
                return null;
            else
                return (double)obj;
        }

        public static double? GDoulbe(this DbDataReader reader, string index)
        {
            var obj = reader[index];
            if (obj == DBNull.Value)
                return null;
            else
                return (double)obj;
        }


        public static float? GSingle(this DbDataReader reader, int index)
        {
            var obj = reader[index];
            if (obj == DBNull.Value)
                return null;
            else
                return (float)obj;
        }

        public static float? GSingle(this DbDataReader reader, string index)
        {
            var obj = reader[index];
            if (obj == DBNull.Value)
                return null;
            else
                return (float)obj;
        }

        /// <summary>
        /// A value boxed as double, such as 1.5, cannot be read here; unboxing to decimal needs a
        /// boxed decimal.
        /// </summary>
        public static decimal? GDecimal(this DbDataReader reader, int index)
        {
            var obj = reader[index];
            if (obj == DBNull.Value)
                return null;
            else
                return (decimal)obj;
        }

        public static decimal? GDecimal(this DbDataReader reader, string index)
        {
            var obj = reader[index];
            if (obj == DBNull.Value)
                return null;
            else
                return (decimal)obj;
        }

        /// <summary>
        /// Returns the DateTime exactly as the provider boxed it, with no conversion of kind or
        /// offset.
        /// </summary>
        public static DateTime? GDateTime(this DbDataReader reader, int index)
        {
            var obj = reader[index];
            if (obj == DBNull.Value)
                return null;
            else
                return (DateTime)obj;
        }

        public static DateTime? GDateTime(this DbDataReader reader, string index)
        {
            var obj = reader[index];
            if (obj == DBNull.Value)
                return null;
            else
                return (DateTime)obj;
        }

        public static DateTime? GTimes(this DbDataReader reader, string index)
        {
            var obj = reader[index];
            if (obj == DBNull.Value)
                return null;
            else
                return (DateTime)obj;
        }

        /// <summary>
        /// A column stored as an integer flag such as 1 is not turned into true; the unboxing cast
        /// throws instead.
        /// </summary>
        public static bool? GBoolean(this DbDataReader reader, int index)
        {
            var obj = reader[index];
            if (obj == DBNull.Value)
                return null;
            else
                return (bool)obj;
        }

        public static bool? GBoolean(this DbDataReader reader, string index)
        {
            var obj = reader[index];
            if (obj == DBNull.Value)
                return null;
            else
                return (bool)obj;
        }
    }
}
