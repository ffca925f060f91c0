/*
 * Empty PurchasePopups subclass that adds no members to its base.
 */
using UnityEngine;

public class PurchasePopupMulti : PurchasePopups {
}
