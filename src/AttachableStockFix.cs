using UnityEngine;
using FistVR;

/// <summary>
/// Puts back the firearm's own shoulder stock whenever it is cleared and no attachable stock is on
/// a mount. It uses the stock state captured once at startup.
/// </summary>
public class AttachableStockFix : MonoBehaviour
{
    [Tooltip("Manually assign the base stock position transform if it is not automatically detected from the firearm.")]
    public Transform OverrideBaseStockPos;

    [Tooltip("Forces the base firearm to register an active shoulder stock upon restoring.")]
    public bool OverrideHasActiveStock = true;

    private FVRFireArm m_firearm;
    private Transform m_savedBaseStockPos;
    private bool m_savedBaseHasStock;
    private bool m_hasInitializedBaseStock;

    public void Awake()
    {
        InitializeFirearm();
    }

    public void Update()
    {
        if (m_firearm == null)
        {
            InitializeFirearm();
            if (m_firearm == null)
            {
                return;
            }
        }

        // Capture runs only once, so later wipes of StockPos never overwrite the saved base value.
        if (!m_hasInitializedBaseStock)
        {
            CaptureBaseStock();
        }
        
        // If the firearm didn't natively have a stock/shoulder support, skip modifications
        if (!m_savedBaseHasStock)
        {
            return;
        }

        // Restore shoulder stock state if it has been wiped and we own the shoulder slot
        if (!m_firearm.HasActiveShoulderStock || m_firearm.StockPos == null)
        {
            // A mounted stock attachment owns the shoulder slot, and restoring here would override
            // it.
            if (!HasMountedStockAttachment())
            {
                m_firearm.StockPos = m_savedBaseStockPos;
                m_firearm.HasActiveShoulderStock = true;
            }
        }
    }

    private void InitializeFirearm()
    {
        m_firearm = GetComponent<FVRFireArm>();
        if (m_firearm == null)
        {
            // Fallback for when this component is on a child object of the firearm.
            m_firearm = GetComponentInParent<FVRFireArm>();
        }

        if (m_firearm != null && !m_hasInitializedBaseStock)
        {
            CaptureBaseStock();
        }
    }

    private void CaptureBaseStock()
    {
        if (m_firearm == null) return;

        // If we have a user override, use it. Otherwise, automatically detect.
        if (OverrideBaseStockPos != null)
        {
            m_savedBaseStockPos = OverrideBaseStockPos;
        }
        else
        {
            m_savedBaseStockPos = m_firearm.StockPos;
        }

        // Firearm has a stock if it has a valid assigned stock position, or if forced to true via override
        m_savedBaseHasStock = m_firearm.HasActiveShoulderStock || (m_savedBaseStockPos != null && OverrideHasActiveStock);
        m_hasInitializedBaseStock = true;
    }

    private bool HasMountedStockAttachment()
    {
        if (m_firearm == null)
        {
            return false;
        }

        // Includes inactive children, so a stock on a disabled object still counts if it sits on a
        // mount.
        AttachableStock[] allStocks = m_firearm.GetComponentsInChildren<AttachableStock>(true);
        foreach (AttachableStock stock in allStocks)
        {
            if (stock != null && stock.Attachment != null && stock.Attachment.curMount != null)
            {
                // Attachable stock is locked into place, treat as having taken over shoulder support
                return true;
            }
        }

        return false;
    }
}
