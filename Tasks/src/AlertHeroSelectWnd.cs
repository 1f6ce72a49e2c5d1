/*
 * Shows a hero picker in a popup and hands the chosen heroes to a delegate supplied by the caller.
 * Create keeps one live instance in the static self, loads the prefab and calls Init. Init builds
 * an inner HeroSelectWnd whose selection callback is GetHeroListData. With a limit of one, a pick
 * is forwarded at once and the popup closes; with a larger limit, the list is forwarded when
 * confirm is clicked. Each close path goes through BackKeys.self.PlayBack rather than destroying
 * the object here.
 */
using UnityEngine;
using System.Collections.Generic;
using Oblefen.Tasks;
using FY.GameData;
using TELRELIN.Network.Protocols.GameClient.GameServer;
using TELRELIN.Network;
using FY.NetworkTasks;

public class AlertHeroSelectWnd : MonoBehaviour
{
    private enum SendType
    {
        CLICK_AND_DESTROY,
        CONFIRM_AND_DESTROY,
    }
    /// <summary>
    /// The most recently created popup; Create destroys the previous one immediately before loading
    /// a new one.
    /// </summary>
    public static AlertHeroSelectWnd self;

    public UIButton m_ConfirmBtn;
    public UIButton m_CancelBtn;

    public GameObject m_Background;

    private int m_nSelectLimit;
    public HeroSelectWnd m_HeroSelectWnd;

    private HeroSelectWnd.ClickDelegate m_ClickD;
    private SendType m_SendType;
    private List<DB_HERO_DATA> m_HeroList = new List<DB_HERO_DATA>();

    void Start()
    {
        UIEventListener.Get( m_ConfirmBtn.gameObject ).onClick += ClickConfirm;
        UIEventListener.Get( m_CancelBtn.gameObject ).onClick += ClickCancel;
        UIEventListener.Get( m_Background ).onClick += DestroyWnd;
    }

    public static AlertHeroSelectWnd Create( Transform parentTrans, Vector3 localPos, HeroSelectWnd.WndSize wndSize, int nSelectLimit, HeroSelectWnd.HeroNumType heroNumType, HeroSelectWnd.ClickDelegate clickD, HeroSelectWnd.FilterType filterType )
    {
        if( self != null ) {
            DestroyImmediate( self.gameObject );
        }
        // A zero or negative limit is treated as single selection, which puts Init into
        // click-and-close mode.
        if( nSelectLimit <= 0 ) {
            nSelectLimit = 1;
        }
        GameObject wnd = GData.dataLoadManager.LoadObject("AlertHeroSelectWnd","ResGUI/CommonWnd/");
        AlertHeroSelectWnd temp = wnd.GetComponent<AlertHeroSelectWnd>();
        NGUITools.SetActive( temp.gameObject, true );

        self = temp;
        temp.transform.parent = parentTrans;

        temp.transform.localPosition = localPos;

        temp.m_ClickD = clickD;

        temp.Init( wndSize, nSelectLimit, heroNumType, clickD, filterType );


        return temp;
    }

    private void Init( HeroSelectWnd.WndSize wndSize, int nSelectLimit, HeroSelectWnd.HeroNumType heroNumType, HeroSelectWnd.ClickDelegate clickD, HeroSelectWnd.FilterType filterType )
    {
        if( m_HeroSelectWnd != null ) {
            Destroy( m_HeroSelectWnd.gameObject );
        }

        // The inner picker reports selections through GetHeroListData, not through clickD; clickD
        // is only called from this class.
        m_HeroSelectWnd = HeroSelectWnd.Create( this.transform, new Vector3( 0, 0, -1 ), wndSize, nSelectLimit, heroNumType, GetHeroListData, filterType );

        // If the picker cannot be built, the popup closes right away and none of the state below
        // is set.
        if( m_HeroSelectWnd == null ) {
            DestroyWnd( null );
            return;
        }

        m_ClickD = clickD;

        m_nSelectLimit = nSelectLimit;

        m_HeroList = m_HeroSelectWnd.GetSelectedHeroData();


        // Single selection needs no buttons, because GetHeroListData delivers the pick and closes
        // the popup.
        if( m_nSelectLimit == 1 ) {
            m_SendType = SendType.CLICK_AND_DESTROY;
            m_ConfirmBtn.gameObject.SetActive( false );
            m_CancelBtn.gameObject.SetActive( false );

        }
        else {
            if( wndSize == HeroSelectWnd.WndSize.ROWS_4 ) {
                m_ConfirmBtn.gameObject.SetActive( false );
                m_CancelBtn.gameObject.SetActive( false );
            }
            else if( wndSize == HeroSelectWnd.WndSize.ROWS_5 ) {
                m_ConfirmBtn.transform.localPosition = new Vector3( 0, -300, m_ConfirmBtn.transform.localPosition.z );
                m_CancelBtn.transform.localPosition = new Vector3( 100, -300, m_CancelBtn.transform.localPosition.z );
            }
            // For any row size, multi-selection ends with confirm visible and cancel hidden.
            m_SendType = SendType.CONFIRM_AND_DESTROY;
            m_ConfirmBtn.gameObject.SetActive( true );
            m_CancelBtn.gameObject.SetActive( false );
        }
    }

    void GetHeroListData( List<DB_HERO_DATA> list )
    {
        if( list == null ) {
            return;
        }
        m_HeroList = list;
        if( m_SendType == SendType.CLICK_AND_DESTROY ) {
            if( m_ClickD != null ) {
                m_ClickD( m_HeroList );
            }
            DestroyWnd( null );
        }
    }
    private void ClickConfirm( GameObject go )
    {
        // Sends whatever m_HeroList holds, which is the initial selection if the player changed
        // nothing.
        if( m_ClickD != null ) {
            m_ClickD( m_HeroList );
        }
        DestroyWnd( null );
    }

    private void ClickCancel( GameObject go )
    {
        // Cancel empties the selection but leaves the popup open.
        m_HeroList.Clear();
        m_HeroSelectWnd.DeselectAll();
    }

    private void DestroyWnd( GameObject go )
    {
        // Closing is handed to the back-key stack; the go argument is not used, so internal
        // callers pass null.
        BackKeys.self.PlayBack( null );
    }

}
