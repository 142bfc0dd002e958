/*
 * Value types describing a duel, meaning the opponent, the car, the track and the reward, along
 * with the rewards granted from a lootbox.
 */
using Shared.Cars;
using static Shared.Logic.Currencies;

namespace Base.Communication.Structs
{
    public struct DuelInfo
    {
        public Buffer enemyId;
        public string enemyName;
        public int enemyRating;
        public int enemyLeague;
        public Car car;

        public Reward reward;
        public int track;
        public int rerolls;

        public struct Reward
        {
            public int coins;
            public int metal;
            public Lootbox? lootbox;

            public bool IsNothing
            {
                // A reward counts as nothing only when coins and metal are both zero and no
                // lootbox is given.
                get { return coins == 0 && metal == 0 && lootbox == null; }
            }
        }
    }

    public struct LootboxRewards
    {
        public GrantCarResult car;
        public SoftCurrencies softCurrencies;
        public int diamonds;

        public LootboxRewards(int c, int m, int d)
        {
            softCurrencies = new SoftCurrencies() { coins = c, metal = m };
            diamonds = d;
            // In this constructor every field of the struct is assigned, with car given its
            // default value.
            car = default(GrantCarResult);
        }
    }
}
