/*
 * Implements the vault building, which sets the storage caps for coins and metal. The caps live in
 * static fields, so other code can read them without an instance. A zero field falls back to base
 * storage. Awake subscribes to the building's level change and to the debug progress reset. Each
 * level change recomputes both caps and then raises OnVaultLevelChanged, and OnDestroy removes
 * both handlers.
 */
using Shared.Utilities;
using static Shared.Logic.Currencies;
using System;
using UnityEngine;

namespace Base.Buildings
{
    public class Vault : Building
    {
        public static event LevelChanged OnVaultLevelChanged;

        public static Vault I = null;

        /// <summary>
        /// Zero means the cap has not been computed. ResetMaximumBalances writes zero to fall back
        /// to base storage.
        /// </summary>
        private static int s_maximumCoins;
        private static int s_maximumMetal;

        public Vault() { }

        public override BuildingType Type { get { return BuildingType.Vault; } }
        protected override int BaseCoinCost { get { return BuildingDataContainer.Vault.BaseCoinCost; } }
        protected override int BaseMetalCost { get { return BuildingDataContainer.Vault.BaseMetalCost; } }
        protected override int MetalStartLevel { get { return BuildingDataContainer.Vault.MetalStartLevel; } }
        protected override float CostMultiplier { get { return BuildingDataContainer.Vault.CostMultiplier; } }

        protected override void Awake()
        {
            I = this;

            base.Awake();

            // Caps are recomputed only when OnLevelChanged fires. Until then the getters return
            // the base storage values.
            OnLevelChanged += UpdateMaximumBalances;
            UI.DebugMenu.OnProgressReset += ResetMaximumBalances;
        }

        private void OnDestroy()
        {
            OnLevelChanged -= UpdateMaximumBalances;
            UI.DebugMenu.OnProgressReset -= ResetMaximumBalances;
        }

        public static int MaximumCoins { get { return s_maximumCoins != 0 ? s_maximumCoins : BuildingDataContainer.Vault.BaseCoinStorage; } }
        public static int MaximumMetal { get { return s_maximumMetal != 0 ? s_maximumMetal : BuildingDataContainer.Vault.BaseMetalStorage; } }

        public int NextLevelMaximumCoins
        {
            // Previews the cap for the next level. A base of 1000 with a multiplier of 1.5 at
            // Level 2 gives 1000 * 1.5^3 = 3375.
            get { return MathUtils.Round(BuildingDataContainer.Vault.BaseCoinStorage * Mathf.Pow(BuildingDataContainer.Vault.CoinStorageMultiplier, Level + 1)); }
        }
        public int NextLevelMaximumMetal
        {
            get { return MathUtils.Round(BuildingDataContainer.Vault.BaseMetalStorage * Mathf.Pow(BuildingDataContainer.Vault.MetalStorageMultiplier, Level + 1)); }
        }

        public static int GetMaximumBalance(Currency currency)
        {
            if (currency.Id == "coins")
                return MaximumCoins;
            else if (currency.Id == "metal")
                return MaximumMetal;

            // Any currency other than coins and metal has no cap.
            return int.MaxValue;
        }

        private static int CalculateMaximumCoins(int level)
        {
            return MathUtils.Round(BuildingDataContainer.Vault.BaseCoinStorage * Mathf.Pow(BuildingDataContainer.Vault.CoinStorageMultiplier, level));
        }
        private static int CalculateMaximumMetal(int level)
        {
            return MathUtils.Round(BuildingDataContainer.Vault.BaseMetalStorage * Mathf.Pow(BuildingDataContainer.Vault.MetalStorageMultiplier, level));
        }

        private void UpdateMaximumBalances()
        {
            s_maximumCoins = CalculateMaximumCoins(Level);
            s_maximumMetal = CalculateMaximumMetal(Level);

            // Raised after both caps are stored, so listeners read the new values.
            OnVaultLevelChanged?.Invoke();
        }
        private static void ResetMaximumBalances()
        {
            s_maximumCoins = 0;
            s_maximumMetal = 0;
        }
    }
}
