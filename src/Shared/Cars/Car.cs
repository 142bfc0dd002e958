using System;
using System.Globalization;
using System.Linq;
using Base.Buildings;
using Shared.Logic;
using UnityEngine;

namespace Shared.Cars
{
    /// <summary>
    /// One of the player's cars (or a preview of one): its model, rarity and stars, the stats they
    /// give, its durability and its star upgrade.
    /// </summary>
    public class Car
    {
        /// <summary>
        /// A car is whole at 4 durability segments; each race can cost one.
        /// </summary>
        public const int MaxDurability = 4;

        /// <summary>
        /// The range of top speeds over all cars, the same the car info bars show.
        /// </summary>
        private const float SlowestSpeed = 5.8f;
        private const float FastestSpeed = 15.6f;

        private int m_durability = MaxDurability;
        private DateTime? m_repairStarted;

        public string ID { get; private set; }
        public Model Model { get; set; }
        public Rarity Rarity { get; set; }
        public int Stars { get; set; } = 1;
        public DateTime? UpgradeFinishTime { get; set; }

        public float MaximumSpeed => Model.MaximumSpeed * StatMultiplier(Stars);
        public float MaximumSpeedNextStar => Model.MaximumSpeed * StatMultiplier(Stars + 1);

        /// <summary>
        /// Seconds to top speed, so a better car has a lower value.
        /// </summary>
        public float Acceleration => Model.Acceleration / StatMultiplier(Stars);
        public float AccelerationNextStar => Model.Acceleration / StatMultiplier(Stars + 1);

        /// <summary>
        /// Where the top speed lies between the slowest and the fastest car, from 0 to 1.
        /// </summary>
        public float RelativeMaximumSpeed => Mathf.InverseLerp(SlowestSpeed, FastestSpeed, MaximumSpeed);

        /// <summary>
        /// The average acceleration up to top speed, times ten; cars are ranked by it.
        /// </summary>
        public int PowerRating => Mathf.RoundToInt(10f * MaximumSpeed / Acceleration);

        /// <summary>
        /// Each rarity step and each star above the first raise speed and acceleration by the
        /// title data's "Rarity stat bonus" (one value per rarity) and "Star stat bonus".
        /// </summary>
        private float StatMultiplier(int stars)
        {
            float rarityBonus = TitleData.Get<string>("Car", "Rarity stat bonus")
                .Split(';')
                .Select(s => float.Parse(s.Trim(), CultureInfo.InvariantCulture))
                .ElementAt((int)Rarity);
            float starBonus = TitleData.Get<float>("Car", "Star stat bonus");

            return (1f + rarityBonus) * (1f + starBonus * (stars - 1));
        }

        /// <summary>
        /// Seconds the pit stop needs to repair one durability segment of this car.
        /// </summary>
        private int SegmentRepairTime => PitStop.GetRepairTime(this);

        private double SecondsRepairing => m_repairStarted == null ? 0 : Math.Max(0, (ServerTime.Now - m_repairStarted.Value).TotalSeconds);

        public int GetDurability()
        {
            if (m_repairStarted == null)
            {
                return m_durability;
            }

            int repairedSegments = (int)(SecondsRepairing / SegmentRepairTime);
            return Mathf.Min(MaxDurability, m_durability + repairedSegments);
        }

        /// <summary>
        /// Seconds until the next durability segment is back; 0 for a whole car.
        /// </summary>
        public int RepairTimeToNextSegment()
        {
            if (GetDurability() >= MaxDurability)
            {
                return 0;
            }

            int segmentTime = SegmentRepairTime;
            return Mathf.CeilToInt((float)(segmentTime - SecondsRepairing % segmentTime));
        }

        /// <summary>
        /// Seconds until the car is whole again; 0 for a whole car.
        /// </summary>
        public int RepairTimeRemaining()
        {
            if (GetDurability() >= MaxDurability)
            {
                return 0;
            }

            double remaining = (MaxDurability - m_durability) * SegmentRepairTime - SecondsRepairing;
            return Mathf.Max(0, Mathf.CeilToInt((float)remaining));
        }

        /// <summary>
        /// Makes the car whole at once, as a paid repair does on the server.
        /// </summary>
        public void Repair()
        {
            m_durability = MaxDurability;
            m_repairStarted = null;
        }

        /// <summary>
        /// Takes over the server's state of this same car, e.g. after a merge.
        /// </summary>
        public void Update(Base.Communication.Structs.Car car)
        {
            Model = Models.Get(car.Model);
            Rarity = car.Rarity;
            Stars = car.Stars;
            m_durability = car.Durability;
            m_repairStarted = car.RepairStarted;
            UpgradeFinishTime = car.UpgradeFinishTime;
        }

        public static Car FromStruct(Base.Communication.Structs.Car car)
        {
            var result = new Car { ID = car._id };
            result.Update(car);
            return result;
        }

        public static Base.Communication.Structs.Car ToStruct(Car car)
        {
            return new Base.Communication.Structs.Car
            {
                _id = car.ID,
                Model = car.Model._id,
                Rarity = car.Rarity,
                Stars = car.Stars,
                Durability = car.m_durability,
                RepairStarted = car.m_repairStarted,
                UpgradeFinishTime = car.UpgradeFinishTime
            };
        }
    }
}
