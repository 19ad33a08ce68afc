/// <summary>
/// Empty MonoBehaviour declaring no fields, methods or purchase behaviour.
/// </summary>
public class InAppPurchasesManagerWeb : UnityEngine.MonoBehaviour {
}
