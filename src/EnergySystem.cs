/*
 * Tracks a regenerating energy count, stored in Prefs under Energy, and the tick count of the last
 * refill, stored under LastEnergy. A once-per-second coroutine adds one unit per elapsed
 * secondsForEnergy and restamps the time. While energy is full it keeps restamping, so the timer
 * counts from the moment energy drops below full. UseEnergy and the GetEnergy overloads change the
 * count through the property, which caps it at energyFull.
 */
using System;
using System.Collections;
using UnityEngine;

public class EnergySystem : MonoBehaviour
{
    public static EnergySystem instance;

    public int _energyLeft;
    public long secondsLeftForEnergy;

    /// <summary>
    /// The getter reads Prefs every time, so _energyLeft only caches the last read or write. The
    /// setter caps values above energyFull but does not limit them from below.
    /// </summary>
    public int energyLeft
    {
        get
        {
            _energyLeft = Prefs.GetInt( "Energy", energyFull );
            return _energyLeft;
        }
        set
        {
            _energyLeft = Mathf.Min( value, energyFull );
            Prefs.SetInt( "Energy", _energyLeft );
        }
    }

    public DateTime lastEnergyTime
    {
        get
        {
            string t = Prefs.GetString( "LastEnergy", "0" );
            // The time is stored as DateTime ticks, and the default "0" parses to tick zero, which
            // makes the elapsed time very large.
            return new DateTime( long.Parse( t ) );
        }
        set
        {
            Prefs.SetString( "LastEnergy", value.Ticks.ToString() );
        }
    }


    public int energyFull = 5;
    public int secondsForEnergy = 20 * 60;

    void Awake()
    {
        if (instance != null)
        {
            Debug.LogError("Singleton violation");
            return;
        }

        instance = this;

        DontDestroyOnLoad(this);

        StartCoroutine(DoLoop());
    }

    public TimeSpan timeFromLastEnergy
    {
        get
        {
            TimeSpan timeDiffernt = DateTime.UtcNow - lastEnergyTime;
            return timeDiffernt;
        }
    }

    public TimeSpan timeRemaining
    {
        get
        {
            TimeSpan neededTimeSpan = new TimeSpan( 0, 0, secondsForEnergy );
            return ( neededTimeSpan - timeFromLastEnergy );
        }
    }

    public bool fullEnergey
    {
        get
        {
            return energyLeft >= energyFull;
        }
    }

    public string timeRemainingString
    {
        get
        {
            if ( fullEnergey )
                return "Full";
            // Example: with 1200 s per unit and 300 s elapsed, the remaining 900 s shows as 15:00.
            return timeRemaining.Minutes.ToString( "00" ) + ":" + timeRemaining.Seconds.ToString( "00" );
        }
    }

    IEnumerator DoLoop()
    {
        for ( ; ; )
        {
            yield return new WaitForSeconds(1);
            if (fullEnergey)
            {
                lastEnergyTime = DateTime.UtcNow;
                continue;
            }

            if (timeFromLastEnergy.TotalSeconds >= secondsForEnergy)
            {
                int iterations = 0;
                // Beyond 100000 seconds a full refill is granted outright, and the setter caps the
                // sum.
                if (timeFromLastEnergy.TotalSeconds > 100000)
                {
                    //very full
                    iterations = energyFull;
                }
                else
                {

                    // Example: 2500 s elapsed at 1200 s per unit gives 2 units.
                    iterations = (int) timeFromLastEnergy.TotalSeconds / secondsForEnergy;

                }

                energyLeft += iterations;
                MetricsManager.GetInstance().NotifyGetLives( iterations, "Time" );
                lastEnergyTime = DateTime.UtcNow;
            }

            secondsLeftForEnergy = secondsForEnergy - (long)timeFromLastEnergy.TotalSeconds;
        }
    }

    public bool UseEnergy()
    {
        if (energyLeft <= 0)
            return false; 
        energyLeft--;
        MetricsManager.GetInstance().NotifySpendLife();
        return true;
    }

    public bool GetEnergy()
    {
        if ( energyFull <= energyLeft )
            return false;
        energyLeft++;
        return true;
    }

    /// <summary>
    /// Returns how much was actually added. Example: with energyFull 5, energyLeft 3 and amount 4,
    /// energy is set to 5 and 2 is returned.
    /// </summary>
    public int GetEnergy(int amount)
    {
        int energyNeeded = energyFull - energyLeft;
        // Prevent extra gets
        if (amount > energyNeeded)
        {
            energyLeft = energyFull;
            return energyNeeded;
        }

        energyLeft += amount;
        return amount;
    }
}
