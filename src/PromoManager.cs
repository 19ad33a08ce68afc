using UnityEngine;
using System;
using System.Collections;

/// <summary>
/// Promo codes from the settings ("PromoAndroid": a list of { "code", "gems", optional "expires"
/// yyyy-MM-dd }); the player types one in the PromoPrompt, and each code pays its gems once.
/// </summary>
public class PromoManager : SingletonMonoBehaviour<PromoManager> {
	private PromoPrompt prompt;

	/// <summary>
	/// True while some promo is in date and not yet redeemed on this device.
	/// </summary>
	public bool hasActivePromos {
		get {
			ArrayList promos = ServerData.instance != null ? ServerData.instance.promoData : null;
			if (promos == null) {
				return false;
			}
			foreach (object promo in promos) {
				if (IsActive(promo as Hashtable)) {
					return true;
				}
			}
			return false;
		}
	}

	bool IsActive(Hashtable promo) {
		if (promo == null || !promo.ContainsKey("code") || Prefs.HasKey(RedeemedKey(promo["code"].ToString()))) {
			return false;
		}
		DateTime expires;
		if (promo.ContainsKey("expires") && DateTime.TryParse(promo["expires"].ToString(), out expires)) {
			return DateTime.Now < expires;
		}
		return true;
	}

	static string RedeemedKey(string code) {
		return "PromoRedeemed" + code.ToUpperInvariant();
	}

	/// <summary>
	/// Asks the player for a code.
	/// </summary>
	public void GetPromoCode() {
		if (prompt == null) {
			prompt = gameObject.AddComponent<PromoPrompt>();
			prompt.onPromptFinished += Redeem;
		}
		prompt.Show();
	}

	/// <summary>
	/// Codes match without regard to case; an unknown, spent or expired code says so.
	/// </summary>
	void Redeem(string code) {
		code = code == null ? string.Empty : code.Trim();
		ArrayList promos = ServerData.instance != null ? ServerData.instance.promoData : null;
		if (promos != null) {
			foreach (object entry in promos) {
				Hashtable promo = entry as Hashtable;
				if (!IsActive(promo) || !string.Equals(promo["code"].ToString(), code, StringComparison.OrdinalIgnoreCase)) {
					continue;
				}
				int gems = promo.ContainsKey("gems") ? (int)UVUtil.ToLong(promo["gems"]) : 0;
				Prefs.SetInt(RedeemedKey(code), 1);
				// The settings menu is reachable from the title, before the player pressed play.
				if (UserManager.instance.me == null) {
					UserManager.instance.CreateLocalUser();
				}
				UserManager.instance.me.gems += gems;
				UserManager.instance.SaveUserDataAndScoresOnCloud();
				MetricsManager.GetInstance().NotifyGetGems(gems, "Promo", code);
				UVUtil.ShowAlert("Promo", gems + " gems added", "OK");
				return;
			}
		}
		UVUtil.ShowAlert("Promo", "This code is not valid", "OK");
	}
}
