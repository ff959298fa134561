using System;

namespace RenneBex
{
	/// <summary>
	/// DateTimeInterval provides some clever handling of DateTime ranges,
	/// specifically the IsInInterval method to check whether a given DateTime
	/// falls into the defined range.
	/// </summary>
	public class DateTimeInterval
	{
		/// <summary>
		/// A null bound leaves that side open. SetInterval keeps at least one bound set and never
		/// lets Min come after Max.
		/// </summary>
		private DateTime? m_Max = null;
		private DateTime? m_Min = null;

		public DateTimeInterval( DateTime p_MinTime, DateTime p_MaxTime )
		{
			SetInterval( p_MinTime, p_MaxTime );
		}

		public DateTimeInterval( DateTime p_Time, bool after )
		{
			// True sets only a lower bound, false only an upper bound.
			if( after )
				SetInterval( p_Time, null );
			else
				SetInterval( null, p_Time );
		}

		public void SetInterval( DateTime? p_MinTime, DateTime? p_MaxTime )
		{
			if( p_MinTime == null && p_MaxTime == null )
				throw new ArgumentException( "p_Min and p_Max can't both be null" );

			if( p_MinTime != null && p_MaxTime != null && p_MinTime.Value.Ticks > p_MaxTime.Value.Ticks )
				throw new ArgumentException( "start time 'p_MinTime' cannot be after end time 'p_MaxTime' of interval" );

			m_Min = p_MinTime;
			m_Max = p_MaxTime;
		}

		public bool IsInInterval( DateTime p_DateTime )
		{
			// Both bounds are exclusive. With Min 10:00 and Max 12:00, 11:00 is inside but 10:00
			// and 12:00 are outside, so an equal Min and Max accept nothing.
			bool result = true;

			if( m_Min != null )
				result &= p_DateTime.Ticks > m_Min.Value.Ticks;

			if( m_Max != null )
				result &= p_DateTime.Ticks < m_Max.Value.Ticks;

			return result;
		}

		/// <summary>
		/// Gets or sets the minimum DateTime that defines the interval.
		/// If min is null, DateTime.MinValue is returned.
		/// If min is set to a time after max, the old max becomes the min
		/// and the new value becomes the max.
		/// </summary>
		public DateTime Min
		{
			get
			{
				return m_Min == null ? DateTime.MinValue : m_Min.Value;
			}
			set
			{
				// Swapping keeps Min not after Max rather than throwing as SetInterval does.
				if( m_Max != null && m_Max.Value.Ticks < value.Ticks )
				{
					m_Min = m_Max;
					m_Max = value;
				}
				else
				{
					m_Min = value;
				}
			}
		}

		/// <summary>
		/// Gets or sets the maximum DateTime that defines the interval. 
		/// If max is null, DateTime.MaxValue is returned.
		/// If max is set to a time before min, the old min becomes the max
		/// and the new value becomes the min.
		/// </summary>
		public DateTime Max
		{
			get
			{
				return m_Max == null ? DateTime.MaxValue : m_Max.Value;
			}
			set
			{
				if( m_Min != null && m_Min.Value.Ticks > value.Ticks )
				{
					m_Max = m_Min;
					m_Min = value;
				}
				else
				{
					m_Max = value;
				}
			}
		}
	}
}
