/*
 * Holds the player's stamina reference point and experience values in one static instance, which
 * the static accessors read and write. Stamina is stored as a known value at a reference date,
 * optionally moved later by a deferment date. GetCurrentStaminaAndTimeLeft derives the present
 * value from the minutes elapsed since then. A DateTime of zero ticks marks a date as unset, which
 * IsValid and IsRecoverDefermentValid test. Experience is kept as plain values plus a threshold
 * table that GetRequiredExperience searches.
 */
using System;
using System.Collections.Generic;

namespace Pelrania
{
    public partial class StaminaData
    {
        //--- プロパティ宣言 ---
        public static StaminaData instance_;

        private int maxStamina_;

        private int referenceStamina_;
        DateTime    referenceDate_;

        DateTime    recoverDeferDate_;

        // プレイヤーの経験値系
        private int exp_;
        private int expTNL_;
        private long totalExp_;
        /// <summary>
        /// Keys are total-experience thresholds and values are the experience required there.
        /// SortedList keeps the keys ascending, which GetRequiredExperience relies on.
        /// </summary>
        private SortedList<long, int> expTNLs_;

        //--- メソッド定義 ---
        private StaminaData()
        {
            maxStamina_      = 0;
            referenceStamina_= 0;
            referenceDate_   = new DateTime( 0 );

            recoverDeferDate_= new DateTime( 0 );

            exp_ = 0;
            expTNL_ = 0;
            totalExp_ = 0;
            expTNLs_ = new SortedList<long, int>();
        }

        //---スタミナ---

        static StaminaData()
        {
            // The static constructor creates the only instance. The null checks in each accessor
            // apply if the public instance_ field is later set to null.
            instance_ = new StaminaData();
        }


        public static int GetMaxStamina()
        {
            if (instance_ == null)
            {
                return 0;
            }
            else
            {
                return instance_.maxStamina_;
            }
        }

        public static void SetMaxStamina( int maxStamina )
        {
            if (instance_ == null)
            {
                return;
            }

            instance_.maxStamina_ = maxStamina;
        }

        public static void SetupReferenceStamina( int referenceStamina, DateTime referenceDate )
        {
            if (instance_ == null)
            {
                return;
            }

            instance_.referenceStamina_ = referenceStamina;
            // Stored in local time. Deferment dates are converted the same way, so the two compare
            // directly.
            instance_.referenceDate_    = referenceDate.ToLocalTime();
        }

        public static bool IsValid()
        {
            if (instance_ == null)
            {
                return false;
            }
            // Stays false until SetupReferenceStamina has stored a date with non-zero ticks.
            return !(instance_.referenceDate_.CompareTo( new DateTime( 0 ) ) == 0);
        }

        public static void ClearRecoverDeferment()
        {
            if (instance_ == null)
            {
                return;
            }

            instance_.recoverDeferDate_ = new DateTime( 0 );
        }

        public static void SetupRecoverDeferment( DateTime deferDate )
        {
            if (instance_ == null)
            {
                return;
            }

            instance_.recoverDeferDate_ = deferDate.ToLocalTime();
        }

        public static bool IsRecoverDefermentValid()
        {
            if (instance_ == null)
            {
                return false;
            }
            return !(instance_.recoverDeferDate_.CompareTo( new DateTime( 0 ) ) == 0);
        }

        public static int GetCurrentStamina()
        {
            int currentStamina;
            TimeSpan limitTimeLeft;

            if (GetCurrentStaminaAndTimeLeft( out currentStamina, out limitTimeLeft ))
            {
                return currentStamina;
            }

            return 0;
        }

        /// <summary>
        /// Stamina comes back one point a minute (the rate DungeonMng counts spent stamina in)
        /// from the reference date, or from the deferment date while one is set, up to the
        /// maximum. timeLeft is the time until full. False, with 0 and zero, before the reference
        /// is known.
        /// </summary>
        public static bool GetCurrentStaminaAndTimeLeft( out int currentStamina, out TimeSpan timeLeft )
        {
            currentStamina = 0;
            timeLeft       = TimeSpan.Zero;
            if (!IsValid())
            {
                return false;
            }

            DateTime now   = DateTimeManager.GetNowDateTime();
            DateTime start = instance_.referenceDate_;
            // A deferment moves the counting start only when it is later than the reference date.
            // An earlier deferment is ignored.
            if (IsRecoverDefermentValid() && instance_.recoverDeferDate_ > start)
            {
                start = instance_.recoverDeferDate_;
            }
            // Counts whole minutes since start, truncated, and a start in the future counts as 0.
            // Example: reference 10 at 12:00, maximum 30, now 12:05:40. That gives 5 minutes and
            // 15 stamina.
            long minutes   = (now > start) ? (long)(now - start).TotalMinutes : 0;
            long stamina   = instance_.referenceStamina_ + minutes;
            // At or past the maximum, this reports the larger of the reference and the maximum, so
            // a reference above the cap is not lowered. timeLeft stays zero.
            if (instance_.referenceStamina_ >= instance_.maxStamina_ || stamina >= instance_.maxStamina_)
            {
                currentStamina = Math.Max( instance_.referenceStamina_, instance_.maxStamina_ );
                return true;
            }

            currentStamina = (int)stamina;
            // Continuing the example, full is 12:20, which is 30 minus 10 minutes after start, so
            // timeLeft is 14:20 at 12:05:40. If now is before start, the whole span from start is
            // reported.
            DateTime full  = start.AddMinutes( instance_.maxStamina_ - instance_.referenceStamina_ );
            timeLeft       = (now > start) ? full - now : full - start;
            return true;
        }

        //---経験値---

        public static int GetExp()
        {
            if ( instance_ == null )
            {
                return 0;
            }
            else
            {
                return instance_.exp_;
            }
        }

        public static void SetExp( int exp )
        {
            if ( instance_ == null )
            {
                return;
            }

            instance_.exp_ = exp;
        }

        public static int GetExpToNextLevel()
        {
            if ( instance_ == null )
            {
                return 0;
            }
            else
            {
                return instance_.expTNL_;
            }
        }

        public static void SetExpToNextLevel( int expTNL )
        {
            if ( instance_ == null )
            {
                return;
            }

            instance_.expTNL_ = expTNL;
        }

        public static long GetTotalExp()
        {
            if ( instance_ == null )
            {
                return 0;
            }
            else
            {
                return instance_.totalExp_;
            }
        }

        public static void SetTotalExp( long totalExp )
        {
            if ( instance_ == null )
            {
                return;
            }

            instance_.totalExp_ = totalExp;
        }

        /// <summary>
        /// Clears the table before filling it, so a null argument leaves it empty. Keys are parsed
        /// as long and values as int. A key or value that does not parse throws partway through,
        /// and two keys parsing to the same number make SortedList.Add throw.
        /// </summary>
        public static void SetupExpToNextLevelTable( IDictionary<string, object> expTNLs )
        {
            if ( instance_ == null )
            {
                return;
            }

            instance_.expTNLs_.Clear();
            if ( expTNLs != null )
            {
                foreach ( var pair in expTNLs )
                {
                    instance_.expTNLs_.Add( Int64.Parse( pair.Key.ToString() ), Int32.Parse( pair.Value.ToString() ) );
                }
            }
        }

        /// <summary>
        /// Walks the thresholds in ascending order and returns the value of the first key at or
        /// above totalExp. With {100: 50, 300: 80}, a total of 150 gives 80 and a total of 100
        /// gives 50. Totals past the last key get the last value, and an empty table gives 0.
        /// </summary>
        public static int GetRequiredExperience(long totalExp)
        {
            if (instance_ == null)
            {
                return 0;
            }

            int required = 0;
            foreach ( var pair in instance_.expTNLs_ )
            {
                required = pair.Value;
                if (totalExp <= pair.Key)
                {
                    break;
                }
            }
            return required;
        }
    }
}
