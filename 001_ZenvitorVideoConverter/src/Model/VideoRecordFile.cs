/*
 * Wraps a recorded audio/video file record for data binding, exposing its file name, size and
 * duration as strings that fall back to empty when no record is attached. Setting the record or
 * calling Update raises change notifications for the record and all three derived properties
 * together. Delete can remove the file on disk with retries. A nested comparer sorts the formatted
 * Size and Duration texts by meaning instead of by plain text. Equality and hashing both rest on
 * the record's full path, compared without regard to case.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using Zenvitor.Infrastructure.Extension;
using Zenvitor.Infrastructure.Mvvm.Observable;
using Zenvitor.Infrastructure.SystemEx;
using Zenvitor.ScreenRecorder;

namespace Zenvitor.VideoConverter.Model
{
    internal class VideoRecordFile : BindableBase, IEquatable<VideoRecordFile>
    {
        /// <summary>
        /// Assigned only through the private setter, which the constructor uses, so the wrapped
        /// record cannot be swapped from outside.
        /// </summary>
        private RecordAVFile _data;
        public RecordAVFile Data
        {
            get { return _data; }
            private set
            {
                _data = value;
                Update();
            }
        }

        /// <summary>
        /// FileName, Size and Duration read through Data, so they must be announced alongside it.
        /// Public so callers can refresh bindings after the record's contents change in place.
        /// </summary>
        public void Update()
        {
            this.OnPropertyChanged(() => Data);
            this.OnPropertyChanged(() => FileName);
            this.OnPropertyChanged(() => Size);
            this.OnPropertyChanged(() => Duration);
        }

        public string FileName
        {
            get
            {
                if (Data != null)
                {
                    return Data.FileName;
                }
                return string.Empty;
            }
        }

        public string Size
        {
            get
            {
                if (Data != null)
                {
                    return Data.Size;
                }
                return string.Empty;
            }
        }

        public string Duration
        {
            get
            {
                if (Data != null)
                {
                    return Data.Duration;
                }
                return string.Empty;
            }
        }

        public VideoRecordFile(RecordAVFile data)
        {
            Data = data;
        }

        /// <summary>
        /// With deleteFile false, or with no record, nothing happens. Failed attempts are swallowed
        /// and retried up to 100 times, 10 ms apart, so a file that stays locked gives roughly a
        /// second of waiting and then a silent return.
        /// </summary>
        public void Delete(bool deleteFile = false)
        {
            if (deleteFile && Data != null)
            {
                if (File.Exists(Data.FullPath))
                {
                    #region try for 100 times

                    for (int i = 100; i > 0; --i)
                    {
                        try
                        {
                            // Checked again on each pass because the file may vanish between
                            // attempts; a missing file counts as success and ends the loop.
                            if (File.Exists(Data.FullPath))
                            {
                                File.Delete(Data.FullPath);
                            }
                            break;
                        }
                        catch
                        {
                            Thread.Sleep(10);
                        }
                    }

                    #endregion
                }
            }
        }


        /// <summary>
        /// Compares cell values by the column named in PropertyName. Size and Duration get
        /// meaning-aware ordering; other string pairs use case-insensitive ordinal order, and
        /// everything else uses the invariant default comparer.
        /// </summary>
        public class SizeOrDurationComparerAsc : IPropertyComparer
        {
            public string PropertyName { get; set; }

            public int Compare(object x, object y)
            {
                switch (PropertyName)
                {
                    case "Size":
                        var xStrSizeWithUnit = Convert.ToString(x);
                        var yStrSizeWithUnit = Convert.ToString(y);

                        // A value such as "1.5 MB" splits into a number part and a last token that
                        // is tried as a unit name, ignoring case. A value with no space never
                        // counts as having a unit.
                        var xSizes = xStrSizeWithUnit.Split(" ".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                        var ySizes = yStrSizeWithUnit.Split(" ".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                        var xUnit = MathExt.FormatFileSizeUnit.B;
                        var yUnit = MathExt.FormatFileSizeUnit.B;
                        var xHasUnit = xSizes.Length > 1 && Enum.TryParse(xSizes.Last(), true, out xUnit);
                        var yHasUnit = ySizes.Length > 1 && Enum.TryParse(ySizes.Last(), true, out yUnit);

                        if (xHasUnit && yHasUnit)
                        {
                            //同单位
                            if (xUnit == yUnit)
                            {
                                double xValue;
                                double yValue;
                                var xIsValid = double.TryParse(string.Join(" ", xSizes.Take(xSizes.Length - 1)), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out xValue);
                                var yIsValid = double.TryParse(string.Join(" ", ySizes.Take(ySizes.Length - 1)), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out yValue);
                                if (xIsValid && yIsValid)
                                {
                                    return xValue.CompareTo(yValue);
                                }
                                // A parseable number ranks above an unparseable one. If neither
                                // parses, control falls through, and the xHasUnit check below
                                // returns 1.
                                if (xIsValid)
                                {
                                    return 1;
                                }
                                if (yIsValid)
                                {
                                    return -1;
                                }
                            }
                            else
                            {
                                // Different units are ordered by the enum's underlying values, so
                                // "900 KB" against "1.5 MB" is settled by unit alone. The ranking
                                // follows the declaration order of FormatFileSizeUnit.
                                return (xUnit).CompareTo(yUnit);
                            }
                        }

                        // A value with a unit ranks above one without. Only when neither has a
                        // unit does the plain text comparison decide.
                        if (xHasUnit)
                        {
                            return 1;
                        }
                        if (yHasUnit)
                        {
                            return -1;
                        }
                        return string.Compare(xStrSizeWithUnit, yStrSizeWithUnit, StringComparison.OrdinalIgnoreCase);
                    case "Duration":
                        var xDurationStr = Convert.ToString(x);
                        var yDurationStr = Convert.ToString(y);

                        TimeSpan xtime;
                        TimeSpan ytime;
                        // Invariant parsing lets texts such as "00:01:30" and "00:10:00" compare
                        // as time spans. If either side fails to parse, the pair is compared as
                        // case-insensitive text.
                        var xIsTime = TimeSpan.TryParse(xDurationStr, System.Globalization.CultureInfo.InvariantCulture, out xtime);
                        var yIsTime = TimeSpan.TryParse(yDurationStr, System.Globalization.CultureInfo.InvariantCulture, out ytime);
                        if (xIsTime && yIsTime)
                        {
                            return TimeSpan.Compare(xtime, ytime);
                        }
                        return string.Compare(xDurationStr, yDurationStr, StringComparison.OrdinalIgnoreCase);
                    default:
                        if (x is string && y is string)
                        {
                            return StringComparer.OrdinalIgnoreCase.Compare(x, y);
                        }
                        break;
                }

                return System.Collections.Comparer.DefaultInvariant.Compare(x, y);

            }
        }

        public bool Equals(VideoRecordFile other)
        {
            // Identity rests on the full path, compared ignoring case. An instance without a
            // record never equals another here, even itself, although the object overload's
            // reference check still treats an instance as equal to itself.
            if (other == null || _data == null || other._data == null) { return false; }
            if (ReferenceEquals(this, other)) return true;
            return String.Equals(_data.FullPath, other._data.FullPath, StringComparison.OrdinalIgnoreCase);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // The exact runtime type must match, so an instance of a subclass is never equal to a
            // base instance.
            if (obj.GetType() != GetType()) return false;
            return Equals((VideoRecordFile)obj);
        }

        public override int GetHashCode()
        {
            // Hashes with the same case-insensitive comparer that Equals uses, so paths differing
            // only in case land in the same bucket. A missing record or path hashes to 0.
            return _data != null && _data.FullPath != null ? System.StringComparer.OrdinalIgnoreCase.GetHashCode(_data.FullPath) : 0;
        }

        /// <summary>
        /// object.Equals handles null on either side first and only then calls the virtual Equals.
        /// </summary>
        public static bool operator ==(VideoRecordFile left, VideoRecordFile right)
        {
            return object.Equals(left, right);
        }

        public static bool operator !=(VideoRecordFile left, VideoRecordFile right)
        {
            return !object.Equals(left, right);
        }
    }
}
