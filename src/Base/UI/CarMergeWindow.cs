/*
 * Runs a window where the player picks a second car of the same model to combine with OriginalCar,
 * and previews the resulting car, the success chance and the coin and metal cost. OnEnable builds
 * the list of candidate cars, best outcome first. Each browse or swap action changes the shared
 * index, car fields or view references and then calls ShowMergeData to redraw. NextCar and
 * PreviousCar slide a new car view in while the old one slides out and is destroyed, and SwapCars
 * exchanges the two cars and their views with an animation. Merge checks and charges the cost,
 * then hands both cars to the result screen.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Base.Communication.Structs;
using Shared.Cars;
using Shared.Localization;
using Shared.Logic;
using Shared.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Car = Shared.Cars.Car;

namespace Base.UI
{
  public class CarMergeWindow : MenuWindow
  {
    /// <summary>
    /// Must be set before the window is enabled, because OnEnable reads its model at once; SwapCars
    /// replaces it with the chosen candidate.
    /// </summary>
    [NonSerialized] public Car OriginalCar;

    [SerializeField] private CarList.Car m_carPrefab;

    [SerializeField] private CarSprites m_carSprites;

    [SerializeField] private Transform m_originalCarArea;
    [SerializeField] private Transform m_victimCarArea;
    [SerializeField] private Transform m_resultCarArea;
    [SerializeField] private Vector2   m_carBackgroundSize;
    [SerializeField] private Vector2   m_carImageSize;

    [SerializeField] private Button m_previousCarButton;
    [SerializeField] private Button m_nextCarButton;

    [SerializeField] private TextMeshProUGUI m_heading;
    [SerializeField] private TextMeshProUGUI m_swapButtonLabel;
    [SerializeField] private TextMeshProUGUI m_mergeDescription;
    [SerializeField] private TextMeshProUGUI m_mergeButtonLabel;
    [SerializeField] private TextMeshProUGUI m_mergeChanceText;
    [SerializeField] private Image           m_mergeButton;
    [SerializeField] private Sprite          m_certainMergeSprite;
    [SerializeField] private Sprite          m_uncertainMergeSprite;
    [SerializeField] private TextMeshProUGUI m_mergeCostCoins;
    [SerializeField] private TextMeshProUGUI m_mergeCostMetal;

    [SerializeField] private float m_carChangeDelay;

    [SerializeField] private int m_sourceCarDistance;

    [SerializeField] private CarMergeResult m_resultScreen;

    private const int ReferenceScreenWidth = 1920;


    /// <summary>
    /// Candidates share OriginalCar's model, exclude OriginalCar itself and any car in the active
    /// mission, and are sorted by GenerateCarSortKey in descending order.
    /// </summary>
    private List<Car>        m_victimCars;
    private int              m_victimCarIndex;
    private CarList.Car      m_originalCarObject;
    private CarList.Car      m_victimCarObject;
    private CarList.Car      m_resultCarObject;
    private Sprite           m_carSprite;

    /// <summary>
    /// Reads the list at the current index, so the window needs at least one candidate car.
    /// </summary>
    private Car Victim => m_victimCars[m_victimCarIndex];

    /// <summary>
    /// The higher rarity of the two cars sets the exponent: with a multiplier of 2, a coin base of
    /// 100 and rarity index 3, the cost is 2^3 * 100 = 800.
    /// </summary>
    private int MergeCoinCost
    {
      get
      {
        var rarity = (Rarity) Mathf.Max((int) OriginalCar.Rarity, (int) Victim.Rarity);

        var multiplier = Mathf.Pow(TitleData.Get<float>("Car", "Merge cost", "Multiplier"), (int) rarity);
        var baseCost = multiplier * TitleData.Get<float>("Car", "Merge cost", "Base", "Coins");
        return baseCost.Round();
      }
    }

    /// <summary>
    /// Same formula as MergeCoinCost, but with the metal base value.
    /// </summary>
    private int MergeMetalCost
    {
      get
      {
        var rarity = (Rarity) Mathf.Max((int) OriginalCar.Rarity, (int) Victim.Rarity);

        var multiplier = Mathf.Pow(TitleData.Get<float>("Car", "Merge cost", "Multiplier"), (int) rarity);
        var baseCost = multiplier * TitleData.Get<float>("Car", "Merge cost", "Base", "Metal");
        return baseCost.Round();
      }
    }


    /// <summary>
    /// The three views are made once and reused; NextCar and PreviousCar later replace only the
    /// candidate view.
    /// </summary>
    protected override void Awake()
    {
      m_originalCarObject = CreateCar(m_originalCarArea, Vector2.zero);
      m_victimCarObject   = CreateCar(m_victimCarArea,   Vector2.zero);
      m_resultCarObject   = CreateCar(m_resultCarArea,   Vector2.zero);

      // As first sibling, the candidate view draws beneath the other children of its area.
      m_victimCarObject.transform.SetAsFirstSibling();
      
      m_heading.text     = Localizations.I.Translate("CAR_MERGE_HEADER");
      m_swapButtonLabel.text = Localizations.I.Translate("CAR_MERGE_SWAP_BUTTON");
    }


    private void OnEnable()
    {
      // All three views share one sprite, because every candidate has the same model as
      // OriginalCar.
      m_carSprite = m_carSprites.GetSpriteByName(OriginalCar.Model.Name);

      m_originalCarObject.SetSprite(m_carSprite);
      m_originalCarObject.CarData = OriginalCar;
      
      m_victimCars = Player.Cars
        .Where(c => c.Model._id == OriginalCar.Model._id && c != OriginalCar && !InMission(c))
        .OrderByDescending(GenerateCarSortKey)
        .ToList();
      
      // Index 0 is the candidate with the best sort key.
      m_victimCarIndex = 0;

      m_victimCarObject.SetSprite(m_carSprite);
      m_resultCarObject.SetSprite(m_carSprite);
      
      ShowMergeData();
    }


    /// <summary>
    /// The index is not checked here; ShowMergeData disables the next button at the last candidate.
    /// </summary>
    public void NextCar()
    {
      ++m_victimCarIndex;
      var victimCarObject = m_victimCarObject;

      // The new view starts one reference screen width to the right and tweens to the centre,
      // while the old one tweens the same distance to the left.
      m_victimCarObject = CreateCar(m_victimCarArea, new Vector2(ReferenceScreenWidth, 0));
      m_victimCarObject.SetSprite(m_carSprite);
      m_victimCarObject.transform.SetAsFirstSibling();

      ShowMergeData();

      // Stops a tween still running on the outgoing view from a quick earlier click, so only the
      // outward move drives it.
      LeanTween.cancel(victimCarObject.gameObject);
      LeanTween
        .move((RectTransform) victimCarObject.transform, new Vector3(-ReferenceScreenWidth, 0),
              m_carChangeDelay)
        .setEase(LeanTweenType.easeOutSine);
      LeanTween
        .move((RectTransform) m_victimCarObject.transform, Vector3.zero,
              m_carChangeDelay)
        .setEase(LeanTweenType.easeOutSine);

      // Destruction is timed to the tween length, so the outgoing view is removed only after it
      // has slid away.
      Destroy(victimCarObject.gameObject, m_carChangeDelay);
    }


    /// <summary>
    /// Mirror of NextCar: the new view comes in from the left and the old one leaves to the right.
    /// </summary>
    public void PreviousCar()
    {
      --m_victimCarIndex;
      var victimCarObject = m_victimCarObject;

      m_victimCarObject = CreateCar(m_victimCarArea, new Vector2(-ReferenceScreenWidth, 0));
      m_victimCarObject.SetSprite(m_carSprite);
      m_victimCarObject.transform.SetAsFirstSibling();

      ShowMergeData();

      LeanTween.cancel(victimCarObject.gameObject);
      LeanTween
        .move((RectTransform) victimCarObject.transform, new Vector3(ReferenceScreenWidth, 0),
              m_carChangeDelay)
        .setEase(LeanTweenType.easeOutSine);
      LeanTween
        .move((RectTransform) m_victimCarObject.transform, Vector3.zero,
              m_carChangeDelay)
        .setEase(LeanTweenType.easeOutSine);

      Destroy(victimCarObject.gameObject, m_carChangeDelay);
    }


    public void SwapCars()
    {
      StartCoroutine(ISwapCars());
    }


    /// <summary>
    /// Swaps the data first: the candidate becomes OriginalCar and the old original takes its place
    /// in the list, then the two view references are exchanged to match.
    /// </summary>
    private IEnumerator ISwapCars()
    {
      var tempCar = Victim;
      
      m_victimCars[m_victimCarIndex] = OriginalCar;
      OriginalCar                    = tempCar;

      var tempCarObject = m_victimCarObject;
      
      m_victimCarObject  = m_originalCarObject;
      m_originalCarObject = tempCarObject;
      
      var originalCarTransform = (RectTransform) m_originalCarObject.transform;
      // Reparenting to the window while keeping world position lets both views share one parent,
      // so each can tween to the other's anchoredPosition.
      originalCarTransform.SetParent(transform, true);
      
      var victimCarTransform   = (RectTransform) m_victimCarObject.transform;
      victimCarTransform.SetParent(transform, true);
      
      ShowMergeData();
      
      LeanTween.cancel(originalCarTransform);
      LeanTween
        .move(originalCarTransform, victimCarTransform.anchoredPosition, m_carChangeDelay)
        .setEase(LeanTweenType.easeOutSine);
      
      LeanTween.cancel(victimCarTransform);
      LeanTween
        .move(victimCarTransform, originalCarTransform.anchoredPosition, m_carChangeDelay)
        .setEase(LeanTweenType.easeOutSine);

      // After the tweens finish, each view is placed back into its new area, centred.
      yield return new WaitForSeconds(m_carChangeDelay);

      originalCarTransform.SetParent(m_originalCarArea, false);
      originalCarTransform.anchoredPosition = Vector2.zero;
      
      victimCarTransform.SetParent(m_victimCarArea, false);
      victimCarTransform.anchoredPosition = Vector2.zero;
    }
    
    
    /// <summary>
    /// When funds are short, the not-enough window gets Merge itself as its callback. Neither car
    /// is removed here; both are passed to m_resultScreen.
    /// </summary>
    public void Merge()
    {
      if (!Currencies.I.Coins.HasEnough(MergeCoinCost) || !Currencies.I.Metal.HasEnough(MergeMetalCost))
      {
        BuildingMenuWindows.I.ShowNotEnoughCurrencyWindow(CurrencyUseReason.Merge, MergeCoinCost, MergeMetalCost, Merge);
        return;
      }

      Currencies.I.Coins.ChangeBalance(-MergeCoinCost);
      Currencies.I.Metal.ChangeBalance(-MergeMetalCost);

      m_resultScreen.OriginalCar = OriginalCar;
      m_resultScreen.VictimCar   = Victim;
      m_resultScreen.gameObject.SetActive(true);
      gameObject.SetActive(false);
    }


    public void Close()
    {
      gameObject.SetActive(false);
    }


    /// <summary>
    /// Previous is enabled when the index is above 0, and next when another candidate follows. A
    /// chance of 0.75 shows the uncertain sprite and passes 75 to the chance text.
    /// </summary>
    private void ShowMergeData()
    {
      m_victimCarObject.CarData = Victim;
      m_resultCarObject.CarData = GetResultingCar(OriginalCar, Victim);
      
      m_previousCarButton.interactable = m_victimCarIndex > 0;
      m_nextCarButton.interactable     = m_victimCars.Count > m_victimCarIndex + 1;

      m_mergeDescription.text = Localizations.I.Translate(s_descriptions[GetMergeCase(OriginalCar, Victim)]);


      var mergeChance = GetMergeChance(OriginalCar, Victim);
      if (mergeChance < 1.0f)
      {
        m_mergeButton.sprite       = m_uncertainMergeSprite;
        m_mergeButtonLabel.text = Localizations.I.Translate("CAR_MERGE_BUTTON_LABEL_UNCERTAIN");
      }
      else
      {
        m_mergeButton.sprite       = m_certainMergeSprite;
        m_mergeButtonLabel.text = Localizations.I.Translate("CAR_MERGE_BUTTON_LABEL_CERTAIN");
      }

      m_mergeChanceText.text   = Localizations.I.Translate("CAR_MERGE_BUTTON_CHANCE", 100.0f * mergeChance);
      m_mergeCostCoins.text = TextUtils.IntToCurrency(MergeCoinCost);
      m_mergeCostMetal.text = TextUtils.IntToCurrency(MergeMetalCost);
    }


    /// <summary>
    /// Each view hides durability and cannot be made defending, since it is only a preview.
    /// </summary>
    private CarList.Car CreateCar(Transform area, Vector2 position)
    {
      var car = Instantiate(m_carPrefab, area);
      ((RectTransform) car.transform).anchoredPosition = position;

      car.AdjustSize(m_carBackgroundSize, m_carImageSize);
      car.HideDurability();
      car.CanMakeDefending = false;

      return car;
    }


    /// <summary>
    /// Tuples compare element by element, so candidates are ranked by merge chance, then by result
    /// rarity, then by result stars.
    /// </summary>
    private Tuple<float, int, int> GenerateCarSortKey(Car car)
    {
      var resultCar = GetResultingCar(OriginalCar, car);
      var mergeChance = GetMergeChance(OriginalCar, car);
      return Tuple.Create(mergeChance, (int) resultCar.Rarity, resultCar.Stars);
    }


    private static float GetMergeChance(Car originalCar, Car victimCar)
    {
      // Clamped at 0, so a candidate of equal or higher rarity uses the key "0". With original
      // rarity index 3 and candidate 1, the key is "2".
      var rarityDifference = Mathf.Max((int) originalCar.Rarity - (int) victimCar.Rarity, 0);
      return TitleData.Get<float>("Car", "Merge chance", rarityDifference.ToString());
    }


    private enum MergeCase
    {
      EvolveWithRarity,
      EvolveWithStars,
      Merge
    }


    private static readonly Dictionary<MergeCase, string> s_descriptions = new Dictionary<MergeCase, string>
    {
      {MergeCase.EvolveWithRarity, "CAR_MERGE_EVOLVE_WITH_RARITY"},
      {MergeCase.EvolveWithStars, "CAR_MERGE_EVOLVE_WITH_STARS"},
      {MergeCase.Merge, "CAR_MERGE_MERGE"}
    };


    /// <summary>
    /// Order matters: a higher-rarity candidate always evolves to its rarity, even when the
    /// original has 5 stars.
    /// </summary>
    private static MergeCase GetMergeCase(Car originalCar, Car victimCar)
    {
      if ((int) victimCar.Rarity > (int) originalCar.Rarity)
        return MergeCase.EvolveWithRarity;

      if (originalCar.Stars == 5 && (int) originalCar.Rarity < (int) Rarity.Legendary)
        return MergeCase.EvolveWithStars;

      return MergeCase.Merge;
    }


    private static Car GetResultingCar(Car originalCar, Car victimCar)
    {
      // Only Model, Rarity and Stars are set on this preview car.
      var resultCar = new Car {Model = originalCar.Model};

      switch (GetMergeCase(originalCar, victimCar))
      {
        case MergeCase.EvolveWithRarity:
          resultCar.Rarity = victimCar.Rarity;
          // For example, original 4 stars and candidate 2 stars give 4 stars at the candidate's
          // rarity.
          resultCar.Stars  = Mathf.Max(originalCar.Stars, victimCar.Stars);
          break;
        case MergeCase.EvolveWithStars:
          resultCar.Rarity = originalCar.Rarity + 1;
          resultCar.Stars  = 1;
          break;
        case MergeCase.Merge:
          resultCar.Rarity = originalCar.Rarity;
          // For example, 3 stars plus 4 stars is capped at 5.
          resultCar.Stars  = Mathf.Min(originalCar.Stars + victimCar.Stars, 5);
          break;
      }

      return resultCar;
    }


    private static bool InMission(Car car)
    {
      // With no active mission the null-conditional yields null, so a car with a non-null ID
      // counts as not in a mission.
      return Missions.ActiveMission?.Car.Value._id == car.ID;
    }
  }
}
