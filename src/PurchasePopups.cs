/*
 * Abstract, empty MonoBehaviour base that the purchase popup classes derive from.
 */
using UnityEngine;

public abstract class PurchasePopups: MonoBehaviour {
	

}
