/*
 * A one-button message popup that sets its text, grows its background to fit that text and runs an
 * optional callback when OK is clicked. Create goes through the GeneralWnd base and configures the
 * shared m_Self instance. CreateNoNetworkVer loads a separate prefab and keeps that prefab's own
 * text. Destroy removes both the game object recorded by Init and the component.
 */
using UnityEngine;
using Oblefen.Tasks;

public class AlertWnd : GeneralWnd<AlertWnd>
{
    /// <summary>
    /// When false, OK runs the callback but leaves the popup open for the caller to close.
    /// </summary>
    private bool m_bAutoDestroy = true;
    public delegate void OnCallBack();

    public GameObject m_OK;

    public UILabel m_Text;

    public UISprite m_CommentBg;

	public GameObject m_MoveUpObj;
	public GameObject m_MoveDownObj;

    private GameObject self;
    public OnCallBack OnOkBack;

    void Start()
    {
        GData.soundManager.PlaySound( "tip_confirm", "ResDATA/SOUND", false );
        UIEventListener.Get( m_OK ).onClick += OnOK;
    }

    void Update()
    {
        // While K is held, the background is refitted every frame.
        if( Input.GetKey( KeyCode.K ) ) {
            SetBgWH();
        }
    }

    public static AlertWnd Create( Transform parentTrans, Vector3 localPos, string pText, OnCallBack tOnOKBack, bool bCancel = false )
    {
        Create( "AlertWnd", "ResGUI/CommonWnd/", false );
        m_Self.transform.parent = parentTrans;
        m_Self.transform.localPosition = localPos;
        m_Self.Init( pText, tOnOKBack, bCancel );
        NGUITools.SetActive( m_Self.gameObject, true );

        return m_Self;
    }

    public static AlertWnd CreateNoNetworkVer( Transform parentTrans, Vector3 localPos, OnCallBack tOnOKBack )
    {
        GameObject wnd = GData.dataLoadManager.LoadObject("AlertWndNoNetwork","ResGUI/CommonWnd/");
        AlertWnd temp = wnd.GetComponent<AlertWnd>();
        temp.transform.parent = parentTrans;
        temp.transform.localPosition = localPos;
        // Passing the label's current text keeps the wording built into the prefab.
        temp.Init( temp.m_Text.text, tOnOKBack );
        temp.gameObject.SetActive( true );
        return temp;
    }

    public void Init( string pText, OnCallBack tOnOKBack, bool bCancel = false, bool bNoFrameChange = false)
    {
        self = this.gameObject;
        m_Text.text = pText;
        if (!bNoFrameChange)  SetBgWH();

        OnOkBack = tOnOKBack;
        UIImageButton tOKButton = m_OK.GetComponent<UIImageButton>();

        if (tOKButton != null)
        {
            // bCancel wins over bNoFrameChange; with bNoFrameChange alone, the prefab's own
            // sprites are kept.
            if (bCancel)
            {
                tOKButton.normalSprite = "BtnBlack";
                tOKButton.hoverSprite = "BtnBlack";
                tOKButton.pressedSprite = "BtnBlack";
            }
            else if (!bNoFrameChange)
            {
                tOKButton.normalSprite = "BtnRed";
                tOKButton.hoverSprite = "BtnRed";
                tOKButton.pressedSprite = "BtnRed";
            }

            // Shows the chosen normal sprite straight away and resizes it to its pixel size.
            tOKButton.target.spriteName = tOKButton.normalSprite;
            tOKButton.target.MakePixelPerfect();

        }
    }

    public void SetBgWH()
    {
        Transform tSpriteTran = m_CommentBg.transform;

        Transform tLabelTran = m_Text.transform;

        Vector3 tPos = tLabelTran.localPosition;
		
		Vector3 tTextLabelScale = tLabelTran.localScale;
        UILabel tUILabel = m_Text;

        // Label size in units of its own scale; a height of 2 or less leaves the prefab background
        // unchanged.
        Vector3 tWH = ( Vector3 )tUILabel.relativeSize;

        if (tWH.y <= 2) 
			return;

        tWH.x = tSpriteTran.localScale.x;

		// Example: relative height 4, label scale y 20 and borders 10 and 10 give a background
		// height of 100 and tHeightLen 40, so the upper object sits at y 20 and the lower one at y
		// -20.
		float tHeightLen = (tWH.y - 2) * tTextLabelScale.y;
		
        tWH.y *= tTextLabelScale.y;
        tWH.y = tWH.y + m_CommentBg.border.y + m_CommentBg.border.w;

        tWH.z = 1;

        tSpriteTran.localScale = tWH;
		
		if(m_MoveUpObj != null)
		{
			m_MoveUpObj.transform.localPosition = new Vector3(0,tHeightLen/2,0);
		}
		if(m_MoveDownObj != null)
		{
			m_MoveDownObj.transform.localPosition = new Vector3(0,-tHeightLen/2,0);
		}
    }

    public void SetAutoDestroy( bool bAuto )
    {
        m_bAutoDestroy = bAuto;
    }

    private void OnOK( GameObject obj )
    {
        GData.soundManager.PlaySound( "click_next", "ResDATA/SOUND", false );
        if( OnOkBack != null )
        {
            OnOkBack();
        }

        if( m_bAutoDestroy )
        {
            Destroy();
        }
    }

    public void Destroy()
    {
        if( self != null )
        {
            Destroy( self );
        }

        // Without an Init call, self is null and only this component is removed.
        Destroy( this );
    }
}
