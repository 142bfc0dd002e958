/*
 * Holds the data for one technology: its type, level, required lab level and bonus.
 */
using System;

namespace Base.Communication.Structs
{
    public class Technology
    {
        public string _id;
        public TechnologyType Type;
        public int Level;
        public int RequiredLabLevel;
        public double Bonus;
    }
}
