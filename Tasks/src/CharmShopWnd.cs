/*
 * Runs the charm-currency shop, which switches between a hero carousel and an item list. Start
 * wires the buttons and calls Init, which refreshes the time-limited shop data and builds one
 * CharmChara card per entry of g_CharmCharaList. InitItemShop instead builds ShopObj rows from
 * g_CharmList. Paging slides two cards at once in a coroutine, and m_bIsMoving blocks further
 * paging until the slide ends. Buying a hero asks for confirmation and posts C2M_BuyShopItem; the
 * reply arrives in M2C_DrawCard, which plays a draw animation while the back-key bar is hidden.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Oblefen.Tasks;
using TELRELIN.Network.Protocols.GameClient.GameServer;
using FY.GameData;
using FY.NetworkTasks;
using TELRELIN.Network;

public class CharmShopWnd : GeneralWnd<CharmShopWnd>
{
    /// <summary>
    /// Horizontal gap between cards when they are laid out, and the distance a card travels during
    /// one page slide.
    /// </summary>
    private const int m_nMovePos = 720;

    public UILabel m_LimitTime;
    public UILabel m_CharmNumber;
    public UILabel m_CharaName;
    public UILabel m_CharmTargetNumber;
    public UILabel m_CharmTargetNumber_Btn;

    public UILabel m_CharaStatusHP;
    public UILabel m_CharaStatusATK;
    public UILabel m_CharaStatusDEF;

    public UISprite m_HeroRank;
    public UISprite m_HeroStar;
    public UISprite m_HeroFace;

    public GameObject[] m_CharmCharaObject;
    public GameObject[] m_CharmItemObject;

    public GameObject m_GetCharaBtn;
    public GameObject m_MoveToItemBtn;
    public GameObject m_MoveToCharaBtn;
    public GameObject m_NextCharaBtn;
    public GameObject m_PreviousCharaBtn;

    public GameObject m_CharmObjGrid;
    public UIGrid mGrid;
    public UIDraggablePanel m_DragPanel;

    public DrawCardAnim m_DrawCardAnim;

    public SelectNumWnd m_SelectNumWnd;


    /// <summary>
    /// m_nindex is the card in front; m_nextindex is the card leaving during a slide.
    /// </summary>
    private int m_nindex = 0;
    private int m_nextindex = 0;
    /// <summary>
    /// Card count from the last UpdateList; zero disables paging and buying.
    /// </summary>
    private int m_nindexLimit;
    private bool m_bShow = false;
    /// <summary>
    /// Set while a slide coroutine runs, so swipes and buttons cannot start a second slide on top
    /// of it.
    /// </summary>
    private bool m_bIsMoving = false;
    private FY.GameData._SHOPDATA_[] m_ShopDatas;

    private float m_fMoveSpeed = 0.3f;

    private List<CharmChara> m_CharmCharaObjList = new List<CharmChara>();
    private List<UIPanel> m_CharaPanelList = new List<UIPanel>();
    /// <summary>
    /// Resting world position for each card, indexed like m_CharmCharaObjList; every entry is (0,
    /// 0, -110).
    /// </summary>
    private List<Vector3> m_ObjStartPos = new List<Vector3>();

    /// <summary>
    /// Item rows keyed by shop id, so each id may appear only once.
    /// </summary>
    private Dictionary<uint, ShopObj> m_ShopObjList = new Dictionary<uint, ShopObj>();

    void Start()
    {
        UIEventListener.Get( m_MoveToCharaBtn.gameObject ).onClick += MoveToCharaBlock;
        UIEventListener.Get( m_MoveToItemBtn.gameObject ).onClick += MoveToItemBlock;
        UIEventListener.Get( m_GetCharaBtn.gameObject ).onClick += IsBuyCharmShopChara;
        UIEventListener.Get( m_NextCharaBtn.gameObject ).onClick += NextPage;
        UIEventListener.Get( m_PreviousCharaBtn.gameObject ).onClick += FrontPage;

        // For the JP and JPT countries, the limit-time label gets a fixed scale of 21 by 26.
        if( GData.GetCountry() == GameMainObject.Country.JP || GData.GetCountry() == GameMainObject.Country.JPT ) {
            const int nPositionY = 26;
            const int nScaleXY = 21;
            m_LimitTime.gameObject.transform.localScale = new Vector3( (float)nScaleXY, (float)nPositionY, 1f );
        }
        
        Init();
    }
    private void Init()
    {
        // The shop lists are refreshed against server time before the cards are built from them.
        _SHOPDATA_.RefreshTimeShop( GData.PlayerParams.GetServerTimeTicks() );

        // The window's collider receives the OnDrag swipes that turn hero pages; InitItemShop
        // turns it off so that swipes in the item view do not page heroes.
        GeneralWnd<CharmShopWnd>.m_Self.gameObject.collider.enabled = true;
        
        UpdateList();
        m_CharmNumber.text = GData.PlayerParams.m_SelfData.nCharms.ToString();
        // Hero view on, item view off; element 0 of each array is also what the Move buttons test
        // to see which view is showing.
        NGUITools.SetActive( m_CharmCharaObject[0], true );
        NGUITools.SetActive( m_CharmCharaObject[1], true );
        NGUITools.SetActive( m_CharmItemObject[0], false );
        NGUITools.SetActive( m_CharmItemObject[1], false );
        m_PreviousCharaBtn.SetActive( true );
        m_NextCharaBtn.SetActive( true );
    }

    private void InitItemShop()
    {
        GeneralWnd<CharmShopWnd>.m_Self.gameObject.collider.enabled = false;
        m_CharmNumber.text = GData.PlayerParams.m_SelfData.nCharms.ToString();
        NGUITools.SetActive( m_CharmCharaObject[0], false );
        NGUITools.SetActive( m_CharmCharaObject[1], false );
        NGUITools.SetActive( m_CharmItemObject[0], true );
        NGUITools.SetActive( m_CharmItemObject[1], true );

        CreateShopObj();
    }
    private void CreateShopObj()
    {
        ClearItemList();
        foreach( _SHOPDATA_ info in _SHOPDATA_.g_CharmList ) {
            // Each row gets m_SelectNumWnd.SetData as its callback and is priced in charms; Add
            // throws if g_CharmList repeats an id.
            m_ShopObjList.Add( info.id, ShopObj.Create( mGrid.transform, info, m_SelectNumWnd.SetData, _SHOPDATA_.Currency.CHARM ) );
        }
        m_DragPanel.ResetPosition();
        mGrid.repositionNow = true;
    }

    /// <summary>
    /// Rebuilds the hero cards and starts on the first one. An empty hero list leaves
    /// m_CharmCharaObjList empty and no card is shown.
    /// </summary>
    public void UpdateList()
    {
        ClearList();

        m_ShopDatas = _SHOPDATA_.g_CharmCharaList.ToArray();
        m_nindexLimit = m_ShopDatas.Length;

        int nZCord = 0;
        // Indices into m_ShopDatas, m_CharmCharaObjList, m_CharaPanelList and m_ObjStartPos line
        // up, with one entry in each per shop item.
        foreach( _SHOPDATA_ data in m_ShopDatas ) {
            m_ObjStartPos.Add( new Vector3( 0f, 0f, -110f ) );
            // Cards start side by side at local x 0, 720, 1440 and so on; a slide later moves the
            // incoming card to its resting position.
            CharmChara Obj = CharmChara.Create( m_CharmObjGrid.transform, new Vector3( (float)nZCord, 0f, -3f ), data );
            m_CharmCharaObjList.Add( Obj );
            m_CharaPanelList.Add( Obj.gameObject.GetComponent<UIPanel>() );
            nZCord += m_nMovePos;
        }
        m_nindex = 0;
        if( m_nindexLimit == 0 ) return;
        m_CharmCharaObjList[m_nindex].SetData( m_ShopDatas[m_nindex] );
        SetData( m_ShopDatas[m_nindex] );
    }

    public void SetData( _SHOPDATA_ ShopData )
    {
        // nEffectAdd names a special item whose first nItem entry is the hero id; the stats, rank
        // and face all come from that hero.
        _SPECIALITEMDATA_ sdata = _SPECIALITEMDATA_.GetData( (uint)ShopData.nEffectAdd );
        _HERODATA_ hdata = _HERODATA_.GetData( (uint)sdata.nItem[0] );
        ProtoHero proto = new ProtoHero( hdata.id, 1, CTeamPos.MY );

        m_CharaName.text = hdata.pName;
        m_CharmTargetNumber.text = ShopData.uPrice.ToString();
        m_CharmTargetNumber_Btn.text = string.Format( _STRINGDATA_.GetString( 3603 ),ShopData.uPrice.ToString() );
        m_CharaStatusHP.text = hdata.nHP.ToString();
        m_CharaStatusATK.text = hdata.nATK.ToString();
        m_CharaStatusDEF.text = hdata.nDEF.ToString();

        m_LimitTime.text = ShopData.pEDTime;

        m_HeroRank.SetIconEx( "rank" + hdata.cRank, "ui_common01", "ResDATA/ATLAS/", true );
        m_HeroStar.SetIconEx( "stars_big_s" + hdata.cRank, "uiHeroBall", "ResDATA/ATLAS/", true );

        WWWResLoader.LoadResBack loadCallback = new WWWResLoader.LoadResBack( SetRankUpHeroIcon );

        // The face loads asynchronously; SetRankUpHeroIcon runs when it arrives and receives proto
        // so it can place the face.
        m_HeroFace.LoadAndSetIconEx( proto.GroupData.uSDPicID + "w-00", proto.GroupData.pPicPath, "ResDATA/MERC_PIC/" + proto.GroupData.pPicPath + "/", loadCallback, proto, false, true );
    }

    /// <summary>
    /// Destroys the hero cards and empties the card bookkeeping lists; ClearItemList does the same
    /// for the item rows.
    /// </summary>
    private void ClearList()
    {
        foreach( CharmChara chara in m_CharmCharaObjList ) {
            DestroyImmediate( chara.gameObject );
        }
        m_CharmCharaObjList.Clear();
        m_CharaPanelList.Clear();
        m_ObjStartPos.Clear();
    }
    private void ClearItemList()
    {
        foreach( ShopObj obj in m_ShopObjList.Values ) {
            DestroyImmediate( obj.gameObject );
        }
        m_ShopObjList.Clear();
    }

    public void ObjShow( bool bShow )
    {
        m_bShow = bShow;
        if( bShow ) {
            if( !base.gameObject.activeSelf ) {
                base.gameObject.SetActive( true );
            }
            MainScreen.self.ChangeTitleAndBg( 1261, "mainscreen_title", "mainscreen_bg", "ui01" );
        }
        else {
            if( base.gameObject.activeSelf ) {
                base.gameObject.SetActive( false );
            }
        }
    }


    private void SetRankUpHeroIcon( object obj )
    {
        ProtoHero proto = obj as ProtoHero;
        if( proto != null ) {
            // Moves the face down by the hero group's nOffsetY; an argument that is not a
            // ProtoHero leaves the face where it is.
            m_HeroFace.transform.localPosition = new UnityEngine.Vector3( 0, -proto.GroupData.nOffsetY, 0 );
        }
    }

    private void OnDrag( Vector2 Delta )
    {
        // A horizontal drag of more than 10 units turns the page: leftward (negative) goes to the
        // next card, rightward to the previous one.
        if( Delta.x < -10 && !m_bIsMoving ) {
            NextPage( null );
        }
        if( Delta.x > 10 && !m_bIsMoving ) {
            FrontPage( null );
        }
    }

    private void NextPage( object obj )
    {
        if( !m_bIsMoving && m_nindexLimit > 0 ) {
            // The outgoing card is the one before the new index, and the index wraps past the end;
            // for example, with 3 cards, index 2 becomes 0 and card 2 leaves.
            m_nindex++;
            m_nextindex = m_nindex-1;
            if( m_nindex >= m_nindexLimit ) {
                m_nindex = 0;
                m_nextindex = m_nindexLimit - 1;
            }
            m_bIsMoving = true;
            // The incoming card is reactivated and refreshed before the slide, since an earlier
            // slide deactivated it.
            m_CharmCharaObjList[ m_nindex ].gameObject.SetActive( true );
            m_CharmCharaObjList[ m_nindex ].SetData( m_ShopDatas[ m_nindex ] );
            StartCoroutine( DetailNextPageEffect( m_CharaPanelList[ m_nindex ].gameObject, m_CharaPanelList[ m_nextindex ].gameObject, m_ObjStartPos[ m_nindex ], m_ObjStartPos[ m_nextindex ], m_CharaPanelList[ m_nindex ], m_CharaPanelList[ m_nextindex ], m_ShopDatas[ m_nindex ] ) );
        }
    }

    private void FrontPage( object obj )
    {
        if( !m_bIsMoving && m_nindexLimit > 0 ) {
            m_nindex--;
            m_nextindex = m_nindex + 1;
            // Below zero the index wraps to the last card, with card 0 leaving; for example, with
            // 3 cards, index 0 becomes 2.
            if( m_nindex < 0 ) {
                m_nindex = m_nindexLimit - 1;
                m_nextindex = 0;
            }
            m_bIsMoving = true;
            m_CharmCharaObjList[ m_nindex ].gameObject.SetActive( true );
            m_CharmCharaObjList[ m_nindex ].SetData( m_ShopDatas[ m_nindex ] );
            // The argument order differs from NextPage: here Obj is the outgoing card and FrontObj
            // the incoming one.
            StartCoroutine( DetailFrontPageEffect( m_CharaPanelList[ m_nextindex ].gameObject, m_CharaPanelList[ m_nindex ].gameObject, m_ObjStartPos[ m_nextindex ], m_ObjStartPos[ m_nindex ], m_CharaPanelList[ m_nextindex ], m_CharaPanelList[ m_nindex ], m_ShopDatas[ m_nindex ] ) );
        }
    }

    private void GoBuyPointWnd( GameObject obj )
    {
        if( MainScreen.self.m_NewHandWnd != null ) return;

        if( MainScreen.self.m_RecoverApWnd != null ) {
            DestroyImmediate( MainScreen.self.m_RecoverApWnd.gameObject );
        }
        MainScreen.self.CreateAndOpenBuyPointWnd();
        MainScreen.self.m_BackKeys.AddWnd( BackKeys.BackBtnType.BUY_SHOP_WND, BackKeys.BackBtnType.BUY_POINT_WND );
    }

    public void MoveToCharaBlock( GameObject go )
    {
        // If heroes are already showing there is nothing to do; otherwise the whole hero list is
        // rebuilt.
        if( m_CharmCharaObject[0].activeSelf ) return;
        if( !base.gameObject.activeSelf ) { base.gameObject.SetActive( true ); }
        Init();
    }

    public void MoveToItemBlock( GameObject go )
    {
        if( m_CharmItemObject[0].activeSelf ) return;
        if( !base.gameObject.activeSelf ) { base.gameObject.SetActive( true ); }
        InitItemShop();
    }

    private void IsBuyCharmShopChara( GameObject Obj )
    {
        // With no cards there is nothing to buy; with too few charms a note is shown and no dialog
        // opens.
        if( m_nindexLimit == 0 ) return;
        if( m_ShopDatas[m_nindex].uPrice > GData.PlayerParams.m_SelfData.nCharms ) {
            MainScreen.SendNote( 3601 );
            return;
        }

        _SPECIALITEMDATA_ sd = _SPECIALITEMDATA_.GetData( (uint)m_ShopDatas[m_nindex].nEffectAdd );
        _HERODATA_ hd = _HERODATA_.GetData( (uint)sd.nItem[0] );
        string pMessage = string.Empty;
        // Ranks 1 to 7 each pick a message line; any other rank leaves the message empty.
        if( hd.cRank == 1 ) {
            pMessage = _STRINGDATA_.GetString( 137 );
        }
        else if( hd.cRank == 2 ) {
            pMessage = _STRINGDATA_.GetString( 138 );
        }
        else if( hd.cRank == 3 ) {
            pMessage = _STRINGDATA_.GetString( 139 );
        }
        else if( hd.cRank == 4 ) {
            pMessage = _STRINGDATA_.GetString( 140 );
        }
        else if( hd.cRank == 5 ) {
            pMessage = _STRINGDATA_.GetString( 141 );
        }
        else if( hd.cRank == 6 ) {
            pMessage = _STRINGDATA_.GetString( 142 );
        }
        else if( hd.cRank == 7 ) {
            pMessage = _STRINGDATA_.GetString( 143 );
        }

        // Only the Yes choice does anything, by calling BuyShopItem; No has no callback.
        AlertYesNo.Create( GData.m_MainPanel.transform, new Vector3( 0, 0, -1500.0f ),
            string.Format( _GAMEDATA_<_STRINGDATA_>.GetData( 4923 ).pString,
            ( m_ShopDatas[m_nindex].uPrice + _STRINGDATA_.GetString( 3602 ) ),
            1 + _GAMEDATA_<_STRINGDATA_>.GetData( 4905 ).pString + "\n" + pMessage + "-" + hd.pName ),
            BuyShopItem, null, _GAMEDATA_<_STRINGDATA_>.GetData(046).pString, _GAMEDATA_<_STRINGDATA_>.GetData(047).pString );
    }

    private void BuyShopItem()
    {
        // Uses m_nindex as it stands when Yes is pressed, and always buys a single unit.
        NetworkTask.PostPacket( new C2M_BuyShopItem(){ cCurrency = 2, uCount = 1, uShopID = m_ShopDatas[ m_nindex ].id } );
    }

    public void M2C_DrawCard( DB_HERO_DATA[] heroDBData )
    {
        // Any previous draw animation is removed before a new one starts.
        if( m_DrawCardAnim != null ) {
            Destroy( m_DrawCardAnim.gameObject );
        }
        // The back-key bar stays hidden until CloseDrawCardAnim, which the animation is given as
        // its close callback.
        MainScreen.self.m_BackKeys.gameObject.SetActive( false );
        m_DrawCardAnim = DrawCardAnim.Create( base.transform, new Vector3( 0f, 0f, -450f ), heroDBData, CloseDrawCardAnim );
    }

    public void CloseDrawCardAnim()
    {
        MainScreen.self.m_BackKeys.gameObject.SetActive( true );
        MainTask.m_MainTask.RefreshAllBuyItemWnd();
    }

    #region 스크롤 이벤트
    IEnumerator DetailNextPageEffect( GameObject Obj, GameObject FrontObj, Vector3 StartPos, Vector3 FrontStartPos, UIPanel Panel, UIPanel FrontPanel, _SHOPDATA_ data )
    {
        Vector3 MovDis = new Vector3( 1f * m_nMovePos, 0, 0 );
        // Progress is timed with Time.time, so the slide takes m_fMoveSpeed seconds whatever the
        // frame rate.
        float fStartTime = Time.time;
        while( Time.time - fStartTime < m_fMoveSpeed ) {
            float fFactor = ( Time.time - fStartTime ) / m_fMoveSpeed;
            // The incoming card moves from 720 units right of its rest to its rest while fading
            // in; the outgoing card moves 720 left and fades out. Example: at 0.15 s fFactor is
            // 0.5, so the incoming card is 360 right of rest at alpha 0.5.
            Obj.transform.position = StartPos + ( MovDis * ( 1.0f - fFactor ) );
            FrontObj.transform.position = FrontStartPos - ( MovDis * fFactor );
            Panel.SetAlphaRecursive( 1.0f * fFactor, false );
            FrontPanel.SetAlphaRecursive( 1.0f * ( 1.0f - fFactor ), false );
            yield return new WaitForEndOfFrame();
        }
        // The loop can exit before fFactor reaches 1, so the end positions and alphas are set
        // exactly here.
        Obj.transform.position = StartPos;
        FrontObj.transform.position = FrontStartPos - MovDis;
        Panel.SetAlphaRecursive( 1.0f, false );
        FrontPanel.SetAlphaRecursive( 0, false );
        // The outgoing card is hidden, the info labels switch to the new hero, and paging is
        // allowed again.
        FrontObj.SetActive( false );
        SetData( data );
        m_bIsMoving = false;
    }
    IEnumerator DetailFrontPageEffect( GameObject Obj, GameObject FrontObj, Vector3 StartPos, Vector3 FrontStartPos, UIPanel Panel, UIPanel FrontPanel, _SHOPDATA_ data )
    {
        Vector3 MovDis = new Vector3( 1f * m_nMovePos, 0, 0 );
        float fStartTime = Time.time;
        while( Time.time - fStartTime < m_fMoveSpeed ) {
            float fFactor = ( Time.time - fStartTime ) / m_fMoveSpeed;
            // This mirrors the next-page slide: the outgoing card moves 720 right and fades out,
            // while the incoming card comes from 720 left of its rest and fades in.
            Obj.transform.position = StartPos + ( MovDis * fFactor );
            FrontObj.transform.position = FrontStartPos - ( MovDis * ( 1.0f - fFactor ) );
            Panel.SetAlphaRecursive( 1.0f * ( 1.0f - fFactor ), false );
            FrontPanel.SetAlphaRecursive( 1.0f * fFactor, false );
            yield return new WaitForEndOfFrame();
        }
        Obj.transform.position = StartPos + MovDis;
        FrontObj.transform.position = FrontStartPos;
        Panel.SetAlphaRecursive( 0, false );
        FrontPanel.SetAlphaRecursive( 1.0f, false );
        Obj.SetActive( false );
        SetData( data );
        m_bIsMoving = false;
    }

    #endregion

    
}
