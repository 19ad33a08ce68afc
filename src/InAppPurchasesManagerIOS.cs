/// <summary>
/// Empty MonoBehaviour declaring no fields, methods or purchase behaviour.
/// </summary>
public class InAppPurchasesManagerIOS : UnityEngine.MonoBehaviour {
}
