/*
 * Represents a time quantity as a double magnitude paired with a unit from seconds down to
 * nanoseconds. Conversions between units go through GetMultFactor, which turns the source and
 * target units into a power-of-ten ratio. The relational operators rescale both sides to the finer
 * of their two units before comparing. StringToTime parses text such as "1.5ms". ToMinString goes
 * the other way and moves whole multiples of 1000 into a coarser unit for display.
 */
using Renmeza.Torridon.Helpers;
using System;

namespace Renmeza.Torridon.Helpers
{
    /// <summary>
    /// A default instance holds 0 with unit UNSPECIFIED, the first enum member. GetMultFactor
    /// treats UNSPECIFIED like seconds because it leaves its factor at 1.
    /// </summary>
    public struct TimeValue : ICloneable
    {
        internal double mTimeValue;
        internal TimeUnit mTimeUnit;

        /// <summary>
        /// The result is a boxed copy built from both fields, so changing it later does not affect
        /// this instance.
        /// </summary>
        public object Clone() {
            return new TimeValue(mTimeValue, mTimeUnit);
        }

        /// <summary>
        /// The enum order nS &lt; uS &lt; mS &lt; S means the smaller unit is the finer one, and
        /// converting to it keeps values as whole numbers where possible. Example: 1 S &gt; 999 mS
        /// picks mS, compares 1000 with 999, and returns true. This operator and the other three
        /// ordering operators compare exactly, without the tolerance that == uses.
        /// </summary>
        public static bool operator >(TimeValue First, TimeValue Second) {
            TimeUnit lowUnit;
            if (First.TimeUnit < Second.TimeUnit) {
                lowUnit = First.TimeUnit;
            } else {
                lowUnit = Second.TimeUnit;
            }

            double firstSort = First.ToPreciseTime(lowUnit);
            double secondSort = Second.ToPreciseTime(lowUnit);

            if(firstSort > secondSort ) {
                return true;
            } else {
                return false;
            }

        }

        /// <summary>
        /// Uses the same finer-unit conversion as operator &gt;.
        /// </summary>
        public static bool operator >=(TimeValue First, TimeValue Second) {
            TimeUnit lowUnit;
            if (First.TimeUnit < Second.TimeUnit) {
                lowUnit = First.TimeUnit;
            } else {
                lowUnit = Second.TimeUnit;
            }

            double firstSort = First.ToPreciseTime(lowUnit);
            double secondSort = Second.ToPreciseTime(lowUnit);

            if(firstSort >= secondSort ) {
                return true;
            } else {
                return false;
            }

        }

        /// <summary>
        /// Uses the same finer-unit conversion as operator &gt;.
        /// </summary>
        public static bool operator <=(TimeValue First, TimeValue Second) {
            TimeUnit lowUnit;
            if (First.TimeUnit < Second.TimeUnit) {
                lowUnit = First.TimeUnit;
            } else {
                lowUnit = Second.TimeUnit;
            }

            double firstSort = First.ToPreciseTime(lowUnit);
            double secondSort = Second.ToPreciseTime(lowUnit);

            if(firstSort <= secondSort ) {
                return true;
            } else {
                return false;
            }

        }

        /// <summary>
        /// Uses the same finer-unit conversion as operator &gt;.
        /// </summary>
        public static bool operator <(TimeValue First, TimeValue Second) {
            TimeUnit lowUnit;
            if (First.TimeUnit < Second.TimeUnit) {
                lowUnit = First.TimeUnit;
            } else {
                lowUnit = Second.TimeUnit;
            }

            double firstSort = First.ToPreciseTime(lowUnit);
            double secondSort = Second.ToPreciseTime(lowUnit);

            if(firstSort < secondSort ) {
                return true;
            } else {
                return false;
            }

        }

        /// <summary>
        /// Two zero magnitudes are equal whatever their units, and identical value/unit pairs match
        /// without any conversion. Otherwise both sides are converted to the finer unit, e.g. 1 mS
        /// vs 1000 uS both become 1000 uS and compare equal.
        /// </summary>
        public static bool operator ==(TimeValue First, TimeValue Second) {

            //Can never be an exact zerovalue due to conversion factors, so always just zero
            if(First.TimeVal == 0 && Second.TimeVal == 0) {
                return true;
            }
            if (First.TimeVal == Second.TimeVal && First.TimeUnit == Second.TimeUnit){
                return true;
            } else {
                TimeUnit lowUnit;
                if (First.TimeUnit < Second.TimeUnit) {
                    lowUnit = First.TimeUnit;
                } else {
                    lowUnit = Second.TimeUnit;
                }

                double first = First.ToPreciseTime(lowUnit);
                double second = Second.ToPreciseTime(lowUnit);

                // The tolerance is absolute and expressed in the finer unit, so for nS operands it
                // is 0.00001 nS.
                if (Math.Abs(second - first) < 0.00001) {
                    return true;
                } else {
                    return false;
                }

            }

        }

        /// <summary>
        /// Follows the same three steps as ==: both zero, identical pair, then tolerance in the
        /// finer unit.
        /// </summary>
        public static bool operator !=(TimeValue First, TimeValue Second) {

            //Can never be an exact zerovalue due to conversion factors, so always just zero
            if (First.TimeVal == 0 && Second.TimeVal == 0) {
                return false;
            }
            if (First.TimeVal == Second.TimeVal && First.TimeUnit == Second.TimeUnit) {
                return false;
            } else {
                TimeUnit lowUnit;
                if (First.TimeUnit < Second.TimeUnit) {
                    lowUnit = First.TimeUnit;
                } else {
                    lowUnit = Second.TimeUnit;
                }

                double first = First.ToPreciseTime(lowUnit);
                double second = Second.ToPreciseTime(lowUnit);

                if (Math.Abs(second - first) > 0.00001) {
                    return true;
                } else {
                    return false;
                }

            }

        }

        public TimeValue(TimeValue MyTime) {
            mTimeUnit = MyTime.mTimeUnit;
            mTimeValue = MyTime.mTimeValue;
        }

        public TimeValue(double Value, TimeUnit Units) {		
            mTimeUnit = Units;
            mTimeValue = Value;
        }

        /// <summary>
        /// Enum.Parse ignores case here, so "ms" and "MS" both give mS. A name that matches no
        /// member, such as "sec", throws ArgumentException.
        /// </summary>
        public TimeValue(double Value, String Units) {
            mTimeUnit = (TimeUnit) Enum.Parse(typeof(TimeUnit), Units, true);
            mTimeValue = Value;
        }

        public void SetTime(double Value, TimeUnit Units) {
            mTimeUnit = Units;
            mTimeValue = Value;
        }

        /// <summary>
        /// Generates a time value from a string.
        /// </summary>
        /// <param name="TimeString">The string to parse for time.</param>
        /// <param name="Time">On return, contains the time structure represented by the string or 
        /// a default value if the string was in an incorrect time format.</param>
        public static bool StringToTime(String TimeString, out TimeValue Time) {
            bool valOK;
            // Time must be definitely assigned before its fields are written and before
            // Time.mTimeValue is passed as an out argument below.
            Time = new TimeValue();

            try {

                if (TimeString == null || TimeString.Length == 0) {
                    valOK = false;
                    Time = new TimeValue();
                } else {
                    // Lowercasing means "MS" is read as milliseconds, and trimming lets trailing
                    // spaces pass the suffix check.
                    TimeString = TimeString.ToLower().Trim();
                    // The suffix must end in 's'; anything else, such as "10 min", returns false
                    // with a default value.
                    if(TimeString[TimeString.Length-1] == 's') {
                        // A string that is only "s" indexes position -1 here, and the catch below
                        // turns that into false.
                        if(TimeString[TimeString.Length-2] == 'n') {
                            Time.mTimeUnit = TimeUnit.nS;
                        } else if (TimeString[TimeString.Length - 2] == 'u') {
                            Time.mTimeUnit = TimeUnit.uS;
                        } else if(TimeString[TimeString.Length-2] == 'm') {
                            Time.mTimeUnit = TimeUnit.mS;
                        } else {
                            // Any other character before the 's', such as a digit or a space,
                            // means plain seconds.
                            Time.mTimeUnit = TimeUnit.S;
                        }

                        if(Time.mTimeUnit == TimeUnit.S) {
                            // Example: "1.5 ms" keeps "1.5 " after two characters are stripped,
                            // and "2s" keeps "2".
                            TimeString = TimeString.Substring(0, TimeString.Length-1);
                        } else {
                            TimeString = TimeString.Substring(0, TimeString.Length - 2);
                        }

                        // The number is parsed with the current culture's format, and on failure
                        // the partly filled Time is replaced by a default.
                        if(!double.TryParse(TimeString.Trim(), out Time.mTimeValue )) {
                            valOK = false;
                            Time = new TimeValue();
                        } else {
                            valOK = true;
                        }
                    } else {
                        valOK = false;
                        Time = new TimeValue();
                    }
                }
            } catch (Exception) {
                valOK = false;
                Time = new TimeValue();
            }

            return valOK;
		}

        /// <summary>
        /// Returns a string of the time represented by the structure, converted to the smallest value.
        /// </summary>
        public String ToMinString() {
            try { 
                double Val = mTimeValue;
                long Factor = 1;
                String Str;

                // Example: 5000000 nS divides twice to 5 with Factor 1000000, which GetLargerUnit
                // maps to mS, giving "5mS". Zero, negative and non-integral values skip the loop
                // and keep their own unit.
                while ((Val % 1000 == 0) && (Val > 0)) {
                    Val = Val / 1000;
                    Factor = Factor * 1000;
                }
            
                if(Factor > 1) {
                    // When the value holds more multiples of 1000 than the unit can climb,
                    // GetLargerUnit throws and the result is "BAD TIME". Examples are 5000 S, or
                    // 1e12 nS, which reaches Factor 1e12.
                    Str = Val.ToString() + GetLargerUnit(mTimeUnit,Factor).ToString();
                } else {
                    Str = Val.ToString() + mTimeUnit.ToString();
                }
            
                return Str;
            } catch(Exception) {
                // An UNSPECIFIED value that divides at least once also ends up here.
                return "BAD TIME";
            }
        }

        /// <summary>
        /// Returns a string of the time represented by the structure, converted to the smallest value.
        /// </summary>
        public String ToMinString(bool AddSpace) {
            try { 
                double Val = mTimeValue;
                long Factor = 1;
                String Str;

                while ((Val % 1000 == 0) && (Val > 0)) {
                    Val = Val / 1000;
                    Factor = Factor * 1000;
                }

                // Reduces the value in the same way as the parameterless overload; AddSpace only
                // inserts a space between the number and the unit name.
                if (AddSpace) {
                    if (Factor > 1) {
                        Str = Val.ToString() + " " + GetLargerUnit(mTimeUnit, Factor).ToString();
                    } else {
                        Str = Val.ToString() + " " + mTimeUnit.ToString();
                    }
                } else {
                    if (Factor > 1) {
                        Str = Val.ToString() + GetLargerUnit(mTimeUnit, Factor).ToString();
                    } else {
                        Str = Val.ToString() + mTimeUnit.ToString();
                    }
                }

                return Str;
            } catch(Exception) {
                return "BAD TIME";
            }
        }
        /// <summary>
        /// Maps a unit and a power of 1000 to the coarser unit that far up. S and UNSPECIFIED
        /// cannot go any higher, so any factor throws for them.
        /// </summary>
        static TimeUnit GetLargerUnit(TimeUnit Unit, long Factor) {
            switch(Unit) {
                case TimeUnit.S:
                    throw new Exception("Time unit out of range for convertion");
                case TimeUnit.mS:
                    if(Factor == 1000) {
                        return TimeUnit.S;
                    } else {
                        throw new Exception("Time unit out of range for convertion");
                    }
                case TimeUnit.uS:
                    if(Factor == 1000) {
                        return TimeUnit.mS;
                    } else if(Factor == 1000000) {
                        return TimeUnit.S;
                    } else {
                        throw new Exception("Time unit out of range for convertion");
                    }
                case TimeUnit.nS:
                    if (Factor == 1000) {
                        return TimeUnit.uS;
                    } else if (Factor == 1000000) {
                        return TimeUnit.mS;
                    } else if (Factor == 1000000000) {
                        return TimeUnit.S;
                    } else {
                        throw new Exception("Time unit out of range for convertion");
                    }
                default:
                    throw new Exception("Time unit out of range for convertion");
            }
        } 

        /// <summary>
        /// Provides a long value of the wrapped time in the requested unit, where floating point may be needed this requires the approprpriate 'unit' to be specified.
        /// A 0.5 bias is added prior to provide a rounding in the most relevant value.
        /// </summary>
        /// <param name="Unit">Unit to convert the time to</param>
        public long ToLongTime(TimeUnit Unit) {
            double TimeVal;
            double Factor;

            TimeVal = mTimeValue;
            // The factor is target-over-source, so converting 2 mS to uS multiplies by 1000.
            Factor = GetMultFactor(mTimeUnit, Unit);

            // The cast below truncates, so adding 0.5 first rounds non-negative values to the
            // nearest whole unit. Example: 1.2345 mS to uS gives 1234.5 + 0.5 = 1235.
            TimeVal = (TimeVal * Factor) + 0.5;

            // Both positive and negative infinity return long.MaxValue.
            if (double.IsInfinity(TimeVal)) {
                return long.MaxValue;
            } else {
                return (long)TimeVal;
            }
        }

        /// <summary>
        /// Converts the wrapped time to a precise double in the desired unit form.
        /// </summary>
        /// <param name="Unit">Unit to convert the time to</param>
        public double ToPreciseTime(TimeUnit Unit) {
            double Factor;
            double TimeVal;

            TimeVal = mTimeValue;
            Factor = GetMultFactor(mTimeUnit, Unit);

            // Example: 250 uS to mS gives 250 * 0.001 = 0.25 with no rounding.
            return TimeVal * Factor;
        }

        /// <summary>
        /// Converts the wrapped time to a precise double in the requested unit form.
        /// </summary>
        /// <param name="Unit">Unit to convert the time to</param>
        public double ToPreciseTime(string Unit) {
            // Parses the unit case-insensitively, like the string constructor, and throws for
            // unknown names.
            TimeUnit NewUnit = (TimeUnit)Enum.Parse(typeof(TimeUnit), Unit, true);
            double Factor;
            double TimeVal;

            TimeVal = mTimeValue;
            Factor = GetMultFactor(mTimeUnit, NewUnit);

            return TimeVal * Factor;
        }

        /// <summary>
        /// Each unit gets its count per second (S = 1, mS = 1000, uS = 1e6, nS = 1e9). UNSPECIFIED
        /// matches no case and keeps 1, so it converts like seconds.
        /// </summary>
        static double GetMultFactor(TimeUnit From, TimeUnit To) {
            long FromFactor = 1;
            long ToFactor = 1;

            switch (From) {
                case TimeUnit.S:
                    FromFactor = 1;
                    break;
                case TimeUnit.mS:
                    FromFactor = 1000;
                    break;
                case TimeUnit.uS:
                    FromFactor = 1000000;
                    break;
                case TimeUnit.nS:
                    FromFactor = 1000000000;
                    break;
            }

            switch (To) {
                case TimeUnit.S:
                    ToFactor = 1;
                    break;
                case TimeUnit.mS:
                    ToFactor = 1000;
                    break;
                case TimeUnit.uS:
                    ToFactor = 1000000;
                    break;
                case TimeUnit.nS:
                    ToFactor = 1000000000;
                    break;
            }

            // Multiplying by 1.0 forces floating-point division. Long division would truncate
            // results such as 1000 / 1000000 to zero when going from mS to S.
            return (ToFactor * 1.0) / FromFactor;
        }

        public double TimeVal { get => mTimeValue; set => mTimeValue = value; }

        public TimeUnit TimeUnit { get => mTimeUnit; set => mTimeUnit = value; }
    }

    /// <summary>
    /// The declaration order matters, because the comparison operators pick the finer unit by
    /// comparing enum values.
    /// </summary>
    public enum TimeUnit {

        UNSPECIFIED,
        nS,
        uS,
        mS,
        S,
    }
}
