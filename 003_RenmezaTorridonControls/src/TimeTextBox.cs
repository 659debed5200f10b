/*
 * Edits a duration held as a long count of nanoseconds. Text is parsed when the box loses focus or
 * when Enter is released. A valid value is clamped to the Minimum and Maximum range, shown again
 * in the largest unit that divides it exactly, and reported through TimeChanged. Empty or
 * unparsable text turns the box pale violet red and keeps the previous time.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

using Renmeza.Torridon.Helpers;

namespace Renmeza.Torridon.Controls
{
	public class TimeTextBox : TextBox
	{
		public delegate void TimeChangedHandler();

		public event TimeChangedHandler TimeChanged;

		/// <summary>
		/// Current value in nanoseconds. Every path that assigns it clamps it to the minimum and
		/// maximum, except a later change of Maximum.
		/// </summary>
		private long mTime;
		private long mMinimum;
		private long mMaximim;

		protected virtual void OnTimeChanged()
		{
			if (TimeChanged != null)
			{
				TimeChanged();
			}
		}

		public TimeTextBox() : base()
		{
			mTime = 0;
			mMaximim = long.MaxValue;
			mMinimum = 0;
		}

		protected override void OnLostFocus(EventArgs e)
		{
			if (ParseUserValue())
			{
				OnTimeChanged();
			}

			base.OnLostFocus(e);
		}

		protected override void OnKeyUp(KeyEventArgs e)
		{
			// Key value 13 is Enter, so the parse runs when that key is released.
			if ((e.KeyValue == 13) && (ParseUserValue()))
			{
				OnTimeChanged();
			}

			base.OnKeyUp(e);
		}

		private bool ParseUserValue()
		{
			int pos;
			int factor = 0;
			bool error = false;
			long value;

			string s = this.Text;
			s = s.Trim();
			s = s.ToLower();
			s = s.Replace(" ", "");

			if (s.Length == 0)
			{
				BackColor = Color.PaleVioletRed;
				return false;
			}

			// Reads the suffix from the end of the text. For "5ms", pos steps back to 'm', which
			// gives factor 1000000, and the substring "5" gives 5000000 ns. For "2s", the
			// character before 's' is not a unit, so pos is restored and the factor is 1e9.
			pos = s.Length - 1;

			if (s[pos] == 's')
			{
				if (s.Length > 1)
				{
					pos--;
				}

				if (s[pos] == 'm')
				{
					factor = 1000000;
				}
				else if (s[pos] == 'u')
				{
					factor = 1000;
				}
				else if (s[pos] == 'n')
				{
					factor = 1;
				}
				else
				{
					pos++;
					factor = 1000000000;
				}
			}
			else
			{
				// With no trailing 's', a bare number such as "7" counts as microseconds and
				// becomes 7000 ns.
				factor = 1000;
				pos++;
			}

			s = s.Substring(0, pos);

			try
			{
				if (s.Contains("."))
				{
					// Adding 0.5 before the cast rounds to the nearest nanosecond. For example,
					// "1.5ms" gives 1500000.5, which becomes 1500000.
					value = (long)((Convert.ToDouble(s, System.Globalization.CultureInfo.InvariantCulture) * factor) + 0.5d);
				}
				else
				{
					value = Convert.ToInt64(s) * factor;
				}
			}
			catch (Exception)
			{
				value = -1;
				error = true;
			}

			if (!error)
			{
				mTime = value;
				if (mTime < mMinimum)
				{
					mTime = mMinimum;
				}
				if (mTime > mMaximim)
				{
					mTime = mMaximim;
				}
				DisplayTime();
				BackColor = Color.White;
				return true;
			}
			else
			{
				BackColor = Color.PaleVioletRed;
				return false;
			}
		}

		private void DisplayTime()
		{
			long factor = 1;
			long value = mTime;
			string units;
			double display;


			if (value == 0)
			{
				factor = 1;
				units = "";
			}
			else
			{
				factor = 1;
				units = "nS";

				// Each step moves up one unit only while the value divides by 1000. For example,
				// 1500000 ns becomes "1500 uS".
				if ((value % 1000) == 0)
				{
					factor *= 1000;
					value /= 1000;
					units = "uS";
				}

				if ((value % 1000) == 0)
				{
					factor *= 1000;
					value /= 1000;
					units = "mS";
				}

				if ((value % 1000) == 0)
				{
					factor *= 1000;
					value /= 1000;
					units = "S";
				}
			}

			display = (double)mTime / (double)factor;
			display *= 1000.0d;
			display = Math.Floor(display);
			display /= 1000.0d;

			if (units != "")
			{
				this.Text = display + " " + units;
			}
			else
			{
				this.Text = Convert.ToString(display);
			}
		}

		public TimeValue Time
		{
			get
			{
				return new TimeValue((double)mTime, TimeUnit.nS);
			}

			set
			{
				mTime = value.ToLongTime(TimeUnit.nS);
				if (mTime < mMinimum)
				{
					mTime = mMinimum;
				}
				if (mTime > mMaximim)
				{
					mTime = mMaximim;
				}
				DisplayTime();
			}
		}

		public TimeValue Maximum
		{
			get
			{
				return new TimeValue((double)mMaximim, TimeUnit.nS);
			}

			set
			{
				mMaximim = value.ToLongTime(TimeUnit.nS);
			}
		}

		public TimeValue Minimum
		{
			get
			{
				return new TimeValue((double)mMinimum, TimeUnit.nS);
			}

			set
			{
				mMinimum = value.ToLongTime(TimeUnit.nS);
				// Raising the minimum pulls the current time up to it and refreshes the text.
				if (mTime < mMinimum)
				{
					mTime = mMinimum;
					DisplayTime();
				}
			}
		}
	}
}
