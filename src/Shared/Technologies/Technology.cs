/*
 * Base for the technology kinds: DoParse copies level, required lab level and bonus from a server
 * struct. Research costs are not stored but looked up on each read from the ResearchLab singleton
 * by required lab level.
 */
using UnityEngine;
using Base.Communication.Structs;

namespace Shared.Technologies
{
    public abstract class Technology
    {
        public int Level;

        public abstract Base.TechnologyType Type { get; }

        public int ResearchCoinCost
        {
            get { return Base.Buildings.ResearchLab.I.TechnologyCoinCost(RequiredLabLevel); }
        }

        public int ResearchMetalCost
        {
            get { return Base.Buildings.ResearchLab.I.TechnologyMetalCost(RequiredLabLevel); }
        }

        public int RequiredLabLevel { get; private set; }
        public float Bonus { get; private set; }

        protected void DoParse(Base.Communication.Structs.Technology technology)
        {
            Level = technology.Level;
            RequiredLabLevel = technology.RequiredLabLevel;
            Bonus = (float)technology.Bonus;
        }
    }
}
