// Stand-in server endpoints for the first-time tutorial (ftue): its progress, the car it lends, its three
// races (from GameData.json's "Tutorial"), the display name and the closing reward.
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public partial class StandInServer
    {
        JToken TutorialData => Data["Tutorial"];

        static void CheckTutorialRunning(PlayerState player)
        {
            if (player.TutorialProgress.Finished) throw new ServerError(400, "the tutorial is finished");
        }

        /// <summary>The car the tutorial lends for its races; it is not the player's.</summary>
        Car TutorialCar() => Read<Car>(TutorialData["TemporaryCar"]);

        /// <summary>The tutorial race the player is on (1 to 3): the last whose FromStep the progress has reached.</summary>
        int TutorialMatch(PlayerState player)
        {
            var matches = (JArray)TutorialData["Matches"];
            int match = 1;
            for (int i = 0; i < matches.Count; i++)
                if (player.TutorialProgress.Step >= (int)matches[i]["FromStep"]) match = i + 1;
            return match;
        }

        /// <summary>The box the tutorial race gives: its Lootbox type, when it has one and the player holds no box.</summary>
        string TutorialLootboxType(PlayerState player, JToken match) =>
            match["Lootbox"] != null && player.Lootboxes.Count == 0 ? (string)LootboxType((string)match["Lootbox"])["_id"] : null;

        /// <summary>The league of a rating: the last of TitleData "League"/"Rating requirements" it reaches.</summary>
        int LeagueAt(int rating)
        {
            var requirements = ((string)Data["TitleData"]["League"]["Rating requirements"]).Split(';')
                .Select(s => int.Parse(s.Trim(), CultureInfo.InvariantCulture)).ToList();
            return Math.Max(0, requirements.FindLastIndex(r => rating >= r));
        }

        [Route("GET ftue/temp-car")]
        object TutorialTemporaryCar(RequestContext c)
        {
            CheckTutorialRunning(c.Player);
            return TutorialCar();
        }

        /// <summary>The DuelInfo of the player's tutorial race.</summary>
        [Route("GET ftue/duel-data")]
        object TutorialDuelData(RequestContext c)
        {
            CheckTutorialRunning(c.Player);
            int number = TutorialMatch(c.Player);
            var match = TutorialData["Matches"][number - 1];
            string lootbox = TutorialLootboxType(c.Player, match);
            return new
            {
                enemyId = new { type = "Buffer", data = Encoding.UTF8.GetBytes("tutorial-" + number).Select(b => (int)b) },
                enemyName = (string)match["Opponent"],
                enemyRating = (int)match["Rating"],
                enemyLeague = (int)match["League"],
                car = TutorialOpponentCar(number, match),
                reward = new { coins = (int)match["Coins"], metal = (int)match["Metal"], lootbox = lootbox == null ? null : new { _id = (string)null, TypeId = lootbox } },
                track = (int)match["Track"],
                rerolls = 0,
            };
        }

        static Car TutorialOpponentCar(int number, JToken match)
        {
            var car = Read<Car>(match["Car"]);
            car.Id = "tutorial-opponent-" + number;
            return car;
        }

        /// <summary>Body {value}: the step the tutorial has reached.</summary>
        [Route("POST ftue/update-progress")]
        object UpdateTutorialProgress(RequestContext c)
        {
            int? step = (int?)c.Body["value"];
            if (step == null || step < 0 || step > (int)TutorialData["RewardStep"] + 1) throw new ServerError(400, "no tutorial step " + c.Body["value"]);
            c.Player.TutorialProgress.Step = step.Value;
            return c.Player.TutorialProgress;
        }

        /// <summary>
        /// Body {Item1: "Victory"|"Defeat", Item2: the lent car's id, Item3: {fastestLap}}: the tutorial race's
        /// result. Its coins and metal are given whatever the result, and its box when it has one and the
        /// player holds none (the first two races have one); a victory adds RatingGain. The race goes into the
        /// duel history. Answers RaceResult.
        /// </summary>
        [Route("POST ftue/send-duel-result")]
        object TutorialDuelResult(RequestContext c)
        {
            CheckTutorialRunning(c.Player);
            string result = (string)c.Body["Item1"];
            if (result != "Victory" && result != "Defeat") throw new ServerError(400, "no race result " + c.Body["Item1"]);
            var car = TutorialCar();
            if ((string)c.Body["Item2"] != car.Id) throw new ServerError(400, "not the tutorial's car: " + c.Body["Item2"]);

            int number = TutorialMatch(c.Player);
            var match = TutorialData["Matches"][number - 1];
            int coins = (int)match["Coins"], metal = (int)match["Metal"];
            string lootboxType = TutorialLootboxType(c.Player, match);
            Lootbox lootbox = lootboxType == null ? null : new Lootbox { Id = PlayerState.NewId(), TypeId = lootboxType };
            int ratingChange = result == "Victory" ? (int)TutorialData["RatingGain"] : 0;

            RecordDuel(c, new DuelRecord
            {
                OpponentName = (string)match["Opponent"],
                Car = car.Id,
                OpponentCar = TutorialOpponentCar(number, match),
                Result = result,
                RatingChange = ratingChange,
                Loot = new DuelLoot { Coins = coins, Metal = metal },
                Track = (int)match["Track"],
                FastestLap = (float?)c.Body["Item3"]?["fastestLap"] ?? float.MaxValue,
            });
            c.Player.Coins += coins;
            c.Player.Metal += metal;
            if (lootbox != null) c.Player.Lootboxes.Add(lootbox);
            c.Player.Rating += ratingChange;
            c.Player.League = LeagueAt(c.Player.Rating);
            return new
            {
                ratingChange,
                rating = c.Player.Rating,
                league = c.Player.League,
                reward = new { coins, metal, lootbox },
                car,
            };
        }

        /// <summary>Takes the display name that PlayFab stored for the account; answers {username}.</summary>
        [Route("POST ftue/update-display-name")]
        object UpdateDisplayName(RequestContext c)
        {
            var account = PlayFabAccount(c.PlayerId) ?? throw new ServerError(400, "no PlayFab account " + c.PlayerId);
            string name = (string)account["DisplayName"];
            if (string.IsNullOrEmpty(name)) throw new ServerError(400, "the account has no display name");
            c.Player.Name = name;
            return new { username = name };
        }

        /// <summary>At the tutorial's last step, once: its Reward; the tutorial is finished. Answers CurrencyBalances.</summary>
        [Route("POST ftue/give-tutorial-reward")]
        object GiveTutorialReward(RequestContext c)
        {
            CheckTutorialRunning(c.Player);
            if (c.Player.TutorialProgress.Step < (int)TutorialData["RewardStep"]) throw new ServerError(400, "the tutorial is not at its end");
            var reward = TutorialData["Reward"];
            int coins = (int)reward["Coins"], metal = (int)reward["Metal"], diamonds = (int)reward["Diamonds"];
            c.Player.Coins += coins;
            c.Player.Metal += metal;
            c.Player.Diamonds += diamonds;
            c.Player.TutorialProgress.Finished = true;
            return new { coins, metal, diamonds };
        }
    }
}
