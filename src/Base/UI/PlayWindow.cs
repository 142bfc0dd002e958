using Base.Communication.Structs;
using Server;
using Shared;
using Shared.Logic;
using Shared.Tutorial;
using Shared.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace Base.UI {
	/// <summary>
	/// The window that is displayed when
	/// the player wants to see all the
	/// kinds of race it can participate in.
	/// </summary>
	public class PlayWindow : MenuWindow {
	}
}
