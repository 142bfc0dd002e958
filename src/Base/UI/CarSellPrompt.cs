/*
 * Shows a confirmation prompt for selling Car, filling in its texts and the metal price each time
 * it is enabled. Sell posts the car's ID to the server, then applies the reply: it sets the
 * defending car, removes the sold car, adds the metal, refreshes the garage and closes both the
 * info panel and the prompt.
 */
using System.Collections;
using System.Globalization;
using System.Linq;
using Base.Server;
using Shared.Cars;
using Shared.Localization;
using Shared.Logic;
using Shared.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
#pragma warning disable 0649

namespace Base.UI
{
  public class CarSellPrompt : MonoBehaviour
  {
    [System.NonSerialized] public Car Car;

    [SerializeField] private TextMeshProUGUI m_heading;
    [SerializeField] private TextMeshProUGUI m_text;
    [SerializeField] private TextMeshProUGUI m_cancelButtonLabel;
    [SerializeField] private TextMeshProUGUI m_sellButtonLabel;
    [SerializeField] private CarInfoPanel    m_carInfoPanel;

    /// <summary>
    /// The title value is a semicolon list of floats indexed by rarity. For "0; 0.25; 0.5" with
    /// rarity index 1 and a base price of 200, the result is floor(1.25 * 200) = 250. First needs
    /// an entry at the rarity index.
    /// </summary>
    private int SellPrice
    {
      get
      {
        var rarityBonus = TitleData
            .Get<string>("Car", "Rarity stat bonus")
            .Split(';')
            .Select(s => s.Trim())
            .Select(s => float.Parse(s, CultureInfo.InvariantCulture))
            .Skip((int) Car.Rarity)
            .First()
          ;

        return Mathf.FloorToInt((1.0f + rarityBonus) * Car.Model.BaseSellPrice);
      }
    }


    private void OnEnable()
    {
      m_heading.text          = Localizations.I.Translate("CAR_SELL_HEADING");
      m_text.text             = Localizations.I.Translate("CAR_SELL_MESSAGE", TextUtils.Metal + SellPrice);
      m_cancelButtonLabel.text = Localizations.I.Translate("CAR_SELL_BUTTON_CANCEL");
      m_sellButtonLabel.text   = Localizations.I.Translate("CAR_SELL_BUTTON_SELL");
    }


    public void Close()
    {
      gameObject.SetActive(false);
    }


    public void Sell()
    {
      StartCoroutine(ISell());
    }


    /// <summary>
    /// Local state changes only after the request completes; the new defending car comes from the
    /// reply's activeCar.
    /// </summary>
    private IEnumerator ISell()
    {
      var request = Server.Server.Post("cars/sell", new Payload<string>(Car.ID));
      yield return request.SendWebRequest();

      var response = Server.Server.ParseResponse<Response>(request);

      Player.DefendingCar = Player.GetCar(response.activeCar);
      Player.RemoveCar(Car);
      Currencies.I.Metal.ChangeBalance(SellPrice);

      m_carInfoPanel.Garage.Refresh();
      m_carInfoPanel.Close();
      Close();
    }


    private struct Response
    {
#pragma warning disable 649
      public string activeCar;
#pragma warning restore 649
    }
  }
}
