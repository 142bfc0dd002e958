/*
 * Fills a build-menu card with the localized name, description, build time and cost of a building
 * type, using fixed values from BuildingDataContainer. SetBuildingInfo sets the sprite and then
 * calls the Set*Info method for that type. Each of those writes the header and description,
 * formats the build time through BuildTimeToString, and passes the costs to SetCurrencyTexts.
 * SetCurrencyTexts compares the current headquarters level with the level the building requires.
 * If the level is high enough it shows the cost. If not, it overwrites the description, hides the
 * time row and makes the card's Button non-interactable, so it must run after the description has
 * been written.
 */
using Base.UI;
using Shared.Localization;
using Shared.Utilities;
using TMPro;
using UnityEngine;

public class BuildingCard : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI m_nameText;
    [SerializeField] private TextMeshProUGUI m_descriptionText;
    [SerializeField] private TextMeshProUGUI m_timeText;
    [SerializeField] private TextMeshProUGUI m_coinText;
    [SerializeField] private TextMeshProUGUI m_metalText;
    [SerializeField] private TextMeshProUGUI m_headquartersRequiredText;
    [SerializeField] private GameObject m_costPanel;
    [SerializeField] private GameObject m_unableToBuildPanel;
    [SerializeField] private UnityEngine.UI.Image m_buildingImage;

    /// <summary>
    /// The sprite is set before the switch, so a type with no case still gets its image before the
    /// exception is thrown.
    /// </summary>
    public void SetBuildingInfo(Base.Buildings.BuildingType buildingType, Sprite buildingSprite)
    {
        m_buildingImage.sprite = buildingSprite;

        switch (buildingType)
        {
            case Base.Buildings.BuildingType.ConstructionYard:
                SetConstructionYardInfo();
                break;
            case Base.Buildings.BuildingType.Factory:
                SetFactoryInfo();
                break;
            case Base.Buildings.BuildingType.Garage:
                SetGarageInfo();
                break;
            case Base.Buildings.BuildingType.Headquarters:
                SetHeadquartersInfo();
                break;
            case Base.Buildings.BuildingType.PitStop:
                SetPitStopInfo();
                break;
            case Base.Buildings.BuildingType.PROffice:
                SetPROfficeInfo();
                break;
            case Base.Buildings.BuildingType.RaceControl:
                SetRaceControlInfo();
                break;
            case Base.Buildings.BuildingType.ResearchLab:
                SetResearchLabInfo();
                break;
            case Base.Buildings.BuildingType.Vault:
                SetVaultInfo();
                break;
            case Base.Buildings.BuildingType.Warehouse:
                SetWarehouseInfo();
                break;
            case Base.Buildings.BuildingType.Workshop:
                SetWorkshopInfo();
                break;
            default:
                // Any BuildingType value without a case ends up here, so adding a building type
                // requires a new case and a new Set*Info method.
                throw new System.Exception("Building not implemented");
        }
    }

    public void SetConstructionYardInfo()
    {
        m_nameText.text = Localizations.I.Translate("CONSTRUCTION_YARD_HEADER");
        m_descriptionText.text = Localizations.I.Translate("CONSTRUCTION_YARD_DESCRIPTION");
        m_timeText.text = BuildTimeToString(Base.Buildings.BuildingDataContainer.ConstructionYard.BuildTime);
        // The third argument is true when metal is charged from level 1 or below, so the card
        // shows both costs; otherwise it shows only the coin cost and hides the metal text.
        SetCurrencyTexts(Base.Buildings.BuildingDataContainer.ConstructionYard.BaseCoinCost, Base.Buildings.BuildingDataContainer.ConstructionYard.BaseMetalCost,
            (Base.Buildings.BuildingDataContainer.ConstructionYard.MetalStartLevel <= 1), Base.Buildings.BuildingDataContainer.ConstructionYard.RequiredHQLevel);
    }

    public void SetFactoryInfo()
    {
        m_nameText.text = Localizations.I.Translate("FACTORY_HEADER");
        // The translated description contains a placeholder that is filled with the metal symbol
        // from TextUtils.
        m_descriptionText.text = string.Format(Localizations.I.Translate("FACTORY_DESCRIPTION"), TextUtils.Metal);
        m_timeText.text = BuildTimeToString(Base.Buildings.BuildingDataContainer.Factory.BuildTime);
        SetCurrencyTexts(Base.Buildings.BuildingDataContainer.Factory.BaseCoinCost, Base.Buildings.BuildingDataContainer.Factory.BaseMetalCost,
            (Base.Buildings.BuildingDataContainer.Factory.MetalStartLevel <= 1), Base.Buildings.BuildingDataContainer.Factory.RequiredHQLevel);
    }

    public void SetGarageInfo()
    {
        m_nameText.text = Localizations.I.Translate("GARAGE_HEADER");
        m_descriptionText.text = Localizations.I.Translate("GARAGE_DESCRIPTION");
        m_timeText.text = BuildTimeToString(Base.Buildings.BuildingDataContainer.Garage.BuildTime);
        // Garage passes BuildCost rather than BaseCoinCost as the coin figure; the other arguments
        // follow the same pattern as the other buildings.
        SetCurrencyTexts(Base.Buildings.BuildingDataContainer.Garage.BuildCost, Base.Buildings.BuildingDataContainer.Garage.BaseMetalCost,
            (Base.Buildings.BuildingDataContainer.Garage.MetalStartLevel <= 1), Base.Buildings.BuildingDataContainer.Garage.RequiredHQLevel);
    }

    public void SetHeadquartersInfo()
    {
        m_nameText.text = Localizations.I.Translate("HEADQUARTERS_HEADER");
        m_descriptionText.text = string.Format(Localizations.I.Translate("HEADQUARTERS_DESCRIPTION"), TextUtils.Coin);
        m_timeText.text = BuildTimeToString(Base.Buildings.BuildingDataContainer.Headquarters.BuildTime);
        SetCurrencyTexts(Base.Buildings.BuildingDataContainer.Headquarters.BuildCost, Base.Buildings.BuildingDataContainer.Headquarters.BaseMetalCost,
            (Base.Buildings.BuildingDataContainer.Headquarters.MetalStartLevel <= 1), Base.Buildings.BuildingDataContainer.Headquarters.RequiredHQLevel);
    }

    public void SetPitStopInfo()
    {
        m_nameText.text = Localizations.I.Translate("PIT_STOP_HEADER");
        m_descriptionText.text = Localizations.I.Translate("PIT_STOP_DESCRIPTION");
        m_timeText.text = BuildTimeToString(Base.Buildings.BuildingDataContainer.PitStop.BuildTime);
        SetCurrencyTexts(Base.Buildings.BuildingDataContainer.PitStop.BaseCoinCost, Base.Buildings.BuildingDataContainer.PitStop.BaseMetalCost,
            (Base.Buildings.BuildingDataContainer.PitStop.MetalStartLevel <= 1), Base.Buildings.BuildingDataContainer.PitStop.RequiredHQLevel);
    }

    public void SetPROfficeInfo()
    {
        m_nameText.text = Localizations.I.Translate("PR_OFFICE_HEADER");
        m_descriptionText.text = Localizations.I.Translate("PR_OFFICE_DESCRIPTION");
        m_timeText.text = BuildTimeToString(Base.Buildings.BuildingDataContainer.PROffice.BuildTime);
        SetCurrencyTexts(Base.Buildings.BuildingDataContainer.PROffice.BaseCoinCost, Base.Buildings.BuildingDataContainer.PROffice.BaseMetalCost,
            (Base.Buildings.BuildingDataContainer.PROffice.MetalStartLevel <= 1), Base.Buildings.BuildingDataContainer.PROffice.RequiredHQLevel);
    }

    public void SetRaceControlInfo()
    {
        m_nameText.text = Localizations.I.Translate("RACE_CONTROL_HEADER");
        m_descriptionText.text = Localizations.I.Translate("RACE_CONTROL_DESCRIPTION");
        m_timeText.text = BuildTimeToString(Base.Buildings.BuildingDataContainer.RaceControl.BuildTime);
        SetCurrencyTexts(Base.Buildings.BuildingDataContainer.RaceControl.BaseCoinCost, Base.Buildings.BuildingDataContainer.RaceControl.BaseMetalCost,
            (Base.Buildings.BuildingDataContainer.RaceControl.MetalStartLevel <= 1), Base.Buildings.BuildingDataContainer.RaceControl.RequiredHQLevel);
    }

    public void SetResearchLabInfo()
    {
        m_nameText.text = Localizations.I.Translate("RESEARCH_LAB_HEADER");
        m_descriptionText.text = Localizations.I.Translate("RESEARCH_LAB_DESCRIPTION");
        m_timeText.text = BuildTimeToString(Base.Buildings.BuildingDataContainer.ResearchLab.BuildTime);
        SetCurrencyTexts(Base.Buildings.BuildingDataContainer.ResearchLab.BaseCoinCost, Base.Buildings.BuildingDataContainer.ResearchLab.BaseMetalCost,
            (Base.Buildings.BuildingDataContainer.ResearchLab.MetalStartLevel <= 1), Base.Buildings.BuildingDataContainer.ResearchLab.RequiredHQLevel);
    }

    public void SetVaultInfo()
    {
        m_nameText.text = Localizations.I.Translate("VAULT_HEADER");
        // Vault fills two placeholders, the coin symbol as {0} and the metal symbol as {1}, so the
        // translated string must use them in that order.
        m_descriptionText.text = string.Format(Localizations.I.Translate("VAULT_DESCRIPTION"), TextUtils.Coin, TextUtils.Metal);
        m_timeText.text = BuildTimeToString(Base.Buildings.BuildingDataContainer.Vault.BuildTime);
        SetCurrencyTexts(Base.Buildings.BuildingDataContainer.Vault.BaseCoinCost, Base.Buildings.BuildingDataContainer.Vault.BaseMetalCost,
            (Base.Buildings.BuildingDataContainer.Vault.MetalStartLevel <= 1), Base.Buildings.BuildingDataContainer.Vault.RequiredHQLevel);
    }

    public void SetWarehouseInfo()
    {
        m_nameText.text = Localizations.I.Translate("WAREHOUSE_HEADER");
        m_descriptionText.text = Localizations.I.Translate("WAREHOUSE_DESCRIPTION");
        m_timeText.text = BuildTimeToString(Base.Buildings.BuildingDataContainer.Warehouse.BuildTime);
        SetCurrencyTexts(Base.Buildings.BuildingDataContainer.Warehouse.BaseCoinCost, Base.Buildings.BuildingDataContainer.Warehouse.BaseMetalCost,
            (Base.Buildings.BuildingDataContainer.Warehouse.MetalStartLevel <= 1), Base.Buildings.BuildingDataContainer.Warehouse.RequiredHQLevel);
    }

    public void SetWorkshopInfo()
    {
        m_nameText.text = Localizations.I.Translate("WORKSHOP_HEADER");
        m_descriptionText.text = Localizations.I.Translate("WORKSHOP_DESCRIPTION");
        m_timeText.text = BuildTimeToString(Base.Buildings.BuildingDataContainer.Workshop.BuildTime);
        SetCurrencyTexts(Base.Buildings.BuildingDataContainer.Workshop.BaseCoinCost, Base.Buildings.BuildingDataContainer.Workshop.BaseMetalCost,
            (Base.Buildings.BuildingDataContainer.Workshop.MetalStartLevel <= 1), Base.Buildings.BuildingDataContainer.Workshop.RequiredHQLevel);
    }

    /// <summary>
    /// Shows only the largest unit and rounds up, so a time is never understated. For example, 3601
    /// s gives ceil(1.0003) = 2 hours, 3600 s gives 1 hour, 90 s gives ceil(1.5) = 2 minutes, and
    /// 45 s is printed as 45 seconds. Values below 60, including zero or negative ones, are printed
    /// as they are.
    /// </summary>
    private string BuildTimeToString(int seconds)
    {
        string result = TextUtils.Clock + " ";

        if (seconds >= 3600)
        {
            result += string.Format(Localizations.I.Translate("TIME_HOURS"), Mathf.CeilToInt(seconds / 3600f));
            return result;
        }
        // This is reached only when seconds is below 3600, so the minute count is always between 1
        // and 60.
        if (seconds >= 60f)
        {
            result += string.Format(Localizations.I.Translate("TIME_MINUTES"), Mathf.CeilToInt(seconds / 60f));
            return result;
        }

        result += string.Format(Localizations.I.Translate("TIME_SECONDS"), seconds);
        return result;
    }

    private void SetCurrencyTexts(int coinCost, int metalCost, bool showMetal, int requiredHQLevel)
    {
        // When no Headquarters instance exists the level stays 0, so any building that requires a
        // level above 0 appears locked.
        int headquartersLevel = 0;
        if (Base.Buildings.Headquarters.I != null)
            headquartersLevel = Base.Buildings.Headquarters.I.Level;

        // Meeting the required level exactly is enough. With HQ level 2, a building that requires
        // level 2 shows its cost, while one that requires level 3 is locked.
        if (headquartersLevel >= requiredHQLevel)   // if hq level high enough
        {
            if (showMetal == false)
                SetCoinCost(coinCost);
            else
                SetCoinAndMetalCost(coinCost, metalCost);
        }
        else    // if hq level too low and cannot build
        {
            // Replaces the description set earlier by the Set*Info method and upper-cases the
            // localized message that contains the required level.
            m_descriptionText.text = string.Format(Localizations.I.Translate("BUILD_TOO_LOW_HEADQUARTERS_LEVEL"), requiredHQLevel).ToUpper();
            // Deactivates the parent of the time text, which hides the whole time row rather than
            // only the label.
            m_timeText.transform.parent.gameObject.SetActive(false);
            m_unableToBuildPanel.SetActive(true);
            // Requires a Button on the same GameObject as this card; GetComponent returns null
            // otherwise and this line throws.
            GetComponent<UnityEngine.UI.Button>().interactable = false;
        }
    }

    private void SetCoinCost(int coinCost)
    {
        m_coinText.text = TextUtils.Coin + " " + coinCost.ToString();
        // Used when no metal cost applies, so the metal label is hidden rather than showing a zero
        // amount.
        m_metalText.gameObject.SetActive(false);
    }

    private void SetCoinAndMetalCost(int coinCost, int metalCost)
    {
        // Sets both labels but does not activate m_metalText, so the metal cost appears only if
        // that object is already active.
        m_coinText.text = TextUtils.Coin + " " + coinCost.ToString();
        m_metalText.text = TextUtils.Metal + " " + metalCost.ToString();
    }
}
