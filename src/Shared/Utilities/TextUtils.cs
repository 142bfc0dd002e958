using System;
using System.Globalization;
using System.Linq;
using System.Text;
using Base.Communication.Structs;
using Shared.Cars;
using Shared.Localization;
using Shared.Logic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Shared.Utilities
{
    /// <summary>
    /// Icons as rich-text sprite tags, and the number, rarity and star texts the UI shows.
    /// </summary>
    public static class TextUtils
    {
        public const string Coin = "<sprite name=\"coin\">";
        public const string Metal = "<sprite name=\"metal\">";
        public const string Diamond = "<sprite name=\"diamond\">";
        public const string Clock = "<sprite name=\"clock\">";
        public const string Trophy = "<sprite name=\"trophy\">";

        public const string BigGoldChest = "<sprite name=\"gold_chest_big\">";
        public const string MediumGoldChest = "<sprite name=\"gold_chest_medium\">";
        public const string SmallGoldChest = "<sprite name=\"gold_chest_small\">";
        public const string BigMetalChest = "<sprite name=\"metal_chest_big\">";
        public const string MediumMetalChest = "<sprite name=\"metal_chest_medium\">";
        public const string SmallMetalChest = "<sprite name=\"metal_chest_small\">";
        public const string BigDiamondChest = "<sprite name=\"diamond_chest_big\">";
        public const string MediumDiamondChest = "<sprite name=\"diamond_chest_medium\">";
        public const string SmallDiamondChest = "<sprite name=\"diamond_chest_small\">";
        public const string CommonCrate = "<sprite name=\"crate_common\">";
        public const string SilverCrate = "<sprite name=\"crate_silver\">";
        public const string GoldenCrate = "<sprite name=\"crate_golden\">";

        private const string Star = "<sprite name=\"star\">";
        private static readonly Color StarColor = new Color(1f, 0.8f, 0.2f);
        private static readonly Color TagColor = new Color(0.3f, 0.7f, 1f);
        private static readonly Color GainColor = new Color(0.2f, 0.8f, 0.2f);
        private static readonly Color LossColor = new Color(0.9f, 0.2f, 0.2f);

        /// <summary>
        /// Badge colours from the lowest rarity up; rarities past the end reuse the last colour.
        /// </summary>
        private static readonly Color[] s_rarityPalette =
        {
            new Color(0.62f, 0.62f, 0.62f),
            new Color(0.3f, 0.75f, 0.3f),
            new Color(0.25f, 0.5f, 0.95f),
            new Color(0.65f, 0.3f, 0.9f),
            new Color(1f, 0.6f, 0.1f),
            new Color(0.9f, 0.2f, 0.2f),
        };

        /// <summary>
        /// One letter per rarity, in Rarity order: the first letter of its name.
        /// </summary>
        public static readonly string[] RarityLetters = Enum.GetNames(typeof(Rarity))
            .Select(name => name.Substring(0, 1).ToUpper()).ToArray();

        /// <summary>
        /// One badge colour per rarity, in Rarity order.
        /// </summary>
        public static readonly Color[] RarityColors = Enum.GetValues(typeof(Rarity)).Cast<Rarity>()
            .Select(rarity => s_rarityPalette[Mathf.Clamp((int)rarity, 0, s_rarityPalette.Length - 1)]).ToArray();

        /// <summary>
        /// Whole numbers below ten thousand in full, larger ones shortened with K or M, e.g. 12500
        /// gives "12.5K". With showSign, positive amounts get a plus. A size other than 100 sets
        /// the text size in percent.
        /// </summary>
        public static string IntToCurrency(int value, bool showSign = false, int sizePercent = 100)
        {
            string text = Shorten(Math.Abs((long)value));

            if (value < 0)
            {
                text = "-" + text;
            }
            else if (showSign && value > 0)
            {
                text = "+" + text;
            }

            return sizePercent == 100 ? text : $"<size={sizePercent}%>{text}</size>";
        }

        /// <summary>
        /// A signed change, green for a gain and red for a loss, at the given size in percent.
        /// </summary>
        public static string GetRewardText(int amount, int sizePercent)
        {
            string text = IntToCurrency(amount, true, sizePercent);
            if (amount > 0)
            {
                return Colored(text, GainColor);
            }
            if (amount < 0)
            {
                return Colored(text, LossColor);
            }
            return text;
        }

        /// <summary>
        /// The trophies an attack won or lost. The rating change of each result is title data
        /// ("Rating", "Win" and "Loss"), the same numbers the server applies.
        /// </summary>
        public static string GetRatingChangeText(AttackResult result)
        {
            int change = result == AttackResult.Win
                ? TitleData.Get<int>("Rating", "Win")
                : -TitleData.Get<int>("Rating", "Loss");

            return Trophy + GetRewardText(change, 75);
        }

        /// <summary>
        /// 1st, 2nd, 3rd, 4th ... 11th, 12th, 13th ... 21st.
        /// </summary>
        public static string IntToOrdinal(int number)
        {
            int lastTwo = Math.Abs(number) % 100;
            int last = Math.Abs(number) % 10;

            string suffix;
            if (lastTwo >= 11 && lastTwo <= 13)
            {
                suffix = "th";
            }
            else if (last == 1)
            {
                suffix = "st";
            }
            else if (last == 2)
            {
                suffix = "nd";
            }
            else if (last == 3)
            {
                suffix = "rd";
            }
            else
            {
                suffix = "th";
            }

            return number.ToString(CultureInfo.InvariantCulture) + suffix;
        }

        /// <summary>
        /// Roman numerals for 1 to 3999; other numbers stay in digits.
        /// </summary>
        public static string IntToRomanNumeral(int number)
        {
            if (number < 1 || number > 3999)
            {
                return number.ToString(CultureInfo.InvariantCulture);
            }

            int[] values = { 1000, 900, 500, 400, 100, 90, 50, 40, 10, 9, 5, 4, 1 };
            string[] numerals = { "M", "CM", "D", "CD", "C", "XC", "L", "XL", "X", "IX", "V", "IV", "I" };

            var result = new StringBuilder();
            for (int i = 0; i < values.Length; i++)
            {
                while (number >= values[i])
                {
                    result.Append(numerals[i]);
                    number -= values[i];
                }
            }
            return result.ToString();
        }

        /// <summary>
        /// The translated name of a rarity, from the key RARITY_ and its name in capitals.
        /// </summary>
        public static string GetRarityString(Rarity rarity)
        {
            return Localizations.I.Translate("RARITY_" + rarity.ToString().ToUpper());
        }

        /// <summary>
        /// One star per star the car has.
        /// </summary>
        public static string GetStarsText(int stars)
        {
            var text = new StringBuilder();
            for (int i = 0; i < stars; i++)
            {
                text.Append(Star);
            }
            return text.ToString();
        }

        public static void SetStarsText(TMP_Text text, Shared.Cars.Car car, bool colored)
        {
            string stars = GetStarsText(car.Stars);
            text.text = colored ? Colored(stars, StarColor) : stars;
        }

        /// <summary>
        /// Appends the stars on a line of their own, after a rarity set by SetRarityText.
        /// </summary>
        public static void AddStarsText(TMP_Text text, int stars)
        {
            text.text += "\n" + Colored(GetStarsText(stars), StarColor);
        }

        public static void SetRarityText(TMP_Text text, Rarity rarity, bool colored)
        {
            string name = GetRarityString(rarity);
            text.text = colored ? Colored(name, RarityColors[(int)rarity]) : name;
        }

        public static void SetRarityLetterText(TMP_Text text, Image background, Rarity rarity)
        {
            text.text = RarityLetters[(int)rarity];
            background.color = RarityColors[(int)rarity];
        }

        public static void SetTagText(TMP_Text text, string tag, bool colored)
        {
            string tagText = tag ?? string.Empty;
            text.text = colored ? Colored(tagText, TagColor) : tagText;
        }

        private static string Shorten(long value)
        {
            if (value < 10000)
            {
                return value.ToString(CultureInfo.InvariantCulture);
            }
            if (value < 1000000)
            {
                return FormatShort(value / 1000.0) + "K";
            }
            return FormatShort(value / 1000000.0) + "M";
        }

        /// <summary>
        /// One decimal below 100, none above, always rounded down so an amount never reads larger
        /// than it is.
        /// </summary>
        private static string FormatShort(double value)
        {
            if (value < 100)
            {
                return (Math.Floor(value * 10) / 10).ToString("0.#", CultureInfo.InvariantCulture);
            }
            return Math.Floor(value).ToString("0", CultureInfo.InvariantCulture);
        }

        private static string Colored(string text, Color color)
        {
            return $"<color=#{Hex(color.r)}{Hex(color.g)}{Hex(color.b)}>{text}</color>";
        }

        private static string Hex(float channel)
        {
            return Mathf.RoundToInt(Mathf.Clamp01(channel) * 255).ToString("X2");
        }
    }
}
