/*
 * Shows VIP help one level per page, with a slide-in and fade animation. Init must run before
 * UpdatePage, because it sets the starting page and the region's top level that the hints and
 * wrapping read. The previous and next buttons change m_VIPPage, wrap it for TW with the VIP
 * switch and for CH regions, and then redraw through UpdatePage. Closing plays the reverse
 * animation and starts a coroutine that destroys the window once the fades end.
 */
using FY.GameData;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Security.Cryptography;
using UnityEngine;

/// <summary>
/// Paged VIP help. Pages wrap from first to last and back.
/// </summary>
public class VIPHelpWnd : GeneralWnd<VIPHelpWnd> {
	public GameObject m_Front;
    /// <summary>
    /// The tween fields are private and stay null until PlayAnim first adds the components.
    /// </summary>
    TweenPosition m_FrontTP;
    public UISprite m_BackBlack;
    TweenAlpha m_BackBlackTA;
    public UISprite m_BackBlack2;
    TweenAlpha m_BackBlackTA2;

    public GameObject m_ConfirmBtn;
    public GameObject m_PrevBtn;
    public GameObject m_NextBtn;

    public UILabel m_PrevHint;
    public UILabel m_NextHint;
    public UILabel m_NextVIPHint;
    public UILabel m_VIPTitle;
    public UILabel m_VIPContent;

    /// <summary>
    /// Starts at 1 but is replaced by the player's VIP level in Init.
    /// </summary>
    int m_VIPPage = 1;
    /// <summary>
    /// Stays 0 until Init sets it to 7 or 13. It is 0 for any country Init does not list.
    /// </summary>
    int m_VIPLvMax;

    /// <summary>
    /// Unity calls Start once per instance, so these handlers are registered only once even if the
    /// window is shown again.
    /// </summary>
    void Start()
    {
        // A click on the window object itself closes it, the same as the confirm button.
        UIEventListener.Get(this.gameObject).onClick += OnClickConfirmBtn;
        UIEventListener.Get(m_ConfirmBtn).onClick += OnClickConfirmBtn;
        UIEventListener.Get(m_PrevBtn).onClick += OnClickPrevBtn;
        UIEventListener.Get(m_NextBtn).onClick += OnClickNextBtn;
    }

    void OnClickConfirmBtn(GameObject go)
    {
        PlayAnim(false);
    }

    /// <summary>
    /// Tween components are added on first use and then reused. Forward slides in from the left;
    /// back slides out right and fades.
    /// </summary>
    public void PlayAnim(bool bForward)
    {
        if (m_FrontTP == null)
        {
            m_FrontTP = m_Front.AddComponent<TweenPosition>() as TweenPosition;
        }
        if (m_BackBlackTA == null)
        {
            m_BackBlackTA = m_BackBlack.gameObject.AddComponent<TweenAlpha>() as TweenAlpha;
        }
        if ( m_BackBlackTA2 == null)
        {
            m_BackBlackTA2 = m_BackBlack2.gameObject.AddComponent<TweenAlpha>() as TweenAlpha;
    }

        if (bForward)
        {
            // Opening moves m_Front from x -720 to 0 over 0.3 s, while the two overlays fade from
            // 0 to 0.5 and from 0.5 to 1.0 over 0.2 s.
            m_FrontTP.from = new Vector3(-720f, 0f, 0f);
            m_FrontTP.to = new Vector3(0f, 0f, 0f);
            m_FrontTP.duration = 0.3f;
            // Clears any finish receiver so the opening tween calls nothing when it ends.
            m_FrontTP.eventReceiver = null;

            m_BackBlackTA.from = 0f;
            m_BackBlackTA.to = 0.5f;
            m_BackBlackTA.duration = 0.2f;

            m_BackBlackTA2.from = 0.5f;
            m_BackBlackTA2.to = 1.0f;
            m_BackBlackTA2.duration = 0.2f;
        }
        else
        {
            // Closing reverses each range: x 0 to 720, and the overlays fade back to 0 and 0.5.
            m_FrontTP.from = new Vector3(0f, 0f, 0f);
            m_FrontTP.to = new Vector3(720f, 0f, 0f);
            m_FrontTP.duration = 0.3f;

            m_BackBlackTA.from = 0.5f;
            m_BackBlackTA.to = 0.0f;
            m_BackBlackTA.duration = 0.2f;

            m_BackBlackTA2.from = 1.0f;
            m_BackBlackTA2.to = 0.5f;
            m_BackBlackTA2.duration = 0.2f;

            // The window is destroyed 0.2 s after closing starts, when the fades end.
            StartCoroutine("WaitForCloseWnd");
        }

        // Reset before Play so each run starts from its new from values.
        m_FrontTP.Reset();
        m_BackBlackTA.Reset();
        m_BackBlackTA2.Reset();

        m_FrontTP.Play(true);
        m_BackBlackTA.Play(true);
        m_BackBlackTA2.Play(true);
    }

    /// <summary>
    /// StartCoroutine finds this method by its string name, so renaming it without changing the
    /// call stops the window from closing.
    /// </summary>
    IEnumerator WaitForCloseWnd()
    {
        yield return new WaitForSeconds(0.2f);
        CloseWnd();
    }

    void CloseWnd()
    {
        GeneralWnd<VIPHelpWnd>.DestroyWnd();
    }

    public void Init()
    {
        // A player at VIP level 0 starts on page 1; at level 5 the window starts on page 5.
        m_VIPPage = System.Math.Max( 1, GData.PlayerParams.GetVIPLevel() );
        // TW has 7 levels but pages only 1 to 6 under the VIP switch; CH regions page 1 to 13.
        switch ( GData.GetCountry() )
        {
            case GameMainObject.Country.FY:
            case GameMainObject.Country.TW:
            case GameMainObject.Country.TWT:
            case GameMainObject.Country.JP:
            case GameMainObject.Country.JPT:
                m_VIPLvMax = 7;
                break;
            case GameMainObject.Country.CH:
            case GameMainObject.Country.CHT:
            case GameMainObject.Country.CHL:
                m_VIPLvMax = 13;
                break;
    }
    }

    /// <summary>
    /// Fills the previous, next and goal hints, the title and the content for m_VIPPage. Only TW
    /// with the VIP switch and CH regions set the next hint, the goal hint and the page 1 previous
    /// hint.
    /// </summary>
    public void UpdatePage()
    {
        // On page 1 the previous hint names the wrap target, the last page of the region.
        if ( m_VIPPage == 1 )
        {
            if ( ( GData.GetCountry( ) == GameMainObject.Country.TW || GData.GetCountry( ) == GameMainObject.Country.TWT ) && GData.PlayerParams.CheckSystemSwitchFlag( TELRELIN.Network.Protocols.GameClient.GameServer.A2M_SNSwitch.SYSTEM_SWITCH_FLAG.SSF_VIP ) )
            {
                // For TW with the VIP switch the wrap target is m_VIPLvMax - 1, which is 6,
                // matching OnClickPrevBtn.
                m_PrevHint.text = string.Format( FY.GameData._STRINGDATA_.GetString( 3013 ), m_VIPLvMax - 1 );
            }
            else if ( GData.GetCountry( ) == GameMainObject.Country.CH || GData.GetCountry( ) == GameMainObject.Country.CHT || GData.GetCountry( ) == GameMainObject.Country.CHL )
            {
                // CH regions wrap to m_VIPLvMax itself, which is 13.
                m_PrevHint.text = string.Format( FY.GameData._STRINGDATA_.GetString( 3013 ), m_VIPLvMax );
            }
        }
        else
        {
            // Above page 1 every country shows the page before, so page 4 gives 3.
            m_PrevHint.text = string.Format( FY.GameData._STRINGDATA_.GetString( 3013 ), m_VIPPage - 1 );
        }

        if ( (GData.GetCountry( ) == GameMainObject.Country.TW || GData.GetCountry( ) == GameMainObject.Country.TWT ) && GData.PlayerParams.CheckSystemSwitchFlag( TELRELIN.Network.Protocols.GameClient.GameServer.A2M_SNSwitch.SYSTEM_SWITCH_FLAG.SSF_VIP ) )
        {
            // On the last page the next hint names page 1, matching the wrap in OnClickNextBtn.
            if ( m_VIPPage == m_VIPLvMax - 1 )
            {
                m_NextHint.text = string.Format( FY.GameData._STRINGDATA_.GetString( 3013 ), 1 );
            }
            else
            {
                m_NextHint.text = string.Format( FY.GameData._STRINGDATA_.GetString( 3013 ), m_VIPPage + 1 );
            }
        }
        else if ( GData.GetCountry() == GameMainObject.Country.CH ||
            GData.GetCountry() == GameMainObject.Country.CHT ||
            GData.GetCountry() == GameMainObject.Country.CHL )
        {
            // CH regions treat page 13 as the last page, so the next hint names page 1.
            if ( m_VIPPage == m_VIPLvMax ) // 13
            {
                m_NextHint.text = string.Format( FY.GameData._STRINGDATA_.GetString( 3013 ), 1 );
            }
            else
            {
                m_NextHint.text = string.Format( FY.GameData._STRINGDATA_.GetString( 3013 ), m_VIPPage + 1 );
            }
        }

        if ( ( GData.GetCountry( ) == GameMainObject.Country.TW || GData.GetCountry( ) == GameMainObject.Country.TWT ) && GData.PlayerParams.CheckSystemSwitchFlag( TELRELIN.Network.Protocols.GameClient.GameServer.A2M_SNSwitch.SYSTEM_SWITCH_FLAG.SSF_VIP ) )
        {
            // Hints use the player's own level, not the page shown; at the top level no further
            // points are asked.
            if ( GData.PlayerParams.GetVIPLevel() == m_VIPLvMax - 1 )
            {
                // At the top level, text 3015 shows only the current level.
                m_NextVIPHint.text = string.Format( FY.GameData._STRINGDATA_.GetString( 3015 ), GData.PlayerParams.GetVIPLevel() );
            }
            else
            {
                // Below the top level, text 3014 shows the points still needed and the next level:
                // a level 2 player sees the points for level 3.
                m_NextVIPHint.text = string.Format( FY.GameData._STRINGDATA_.GetString( 3014 ), GData.PlayerParams.GetNeedNextVIPLevelPoint(), GData.PlayerParams.GetVIPLevel() + 1 );
            }
        }
        else if ( GData.GetCountry() == GameMainObject.Country.CH ||
            GData.GetCountry() == GameMainObject.Country.CHT ||
            GData.GetCountry() == GameMainObject.Country.CHL )
        {
            if ( GData.PlayerParams.GetVIPLevel() == m_VIPLvMax )
            {
                m_NextVIPHint.text = string.Format( FY.GameData._STRINGDATA_.GetString( 3015 ), GData.PlayerParams.GetVIPLevel() );
            }
            else
            {
                m_NextVIPHint.text = string.Format( FY.GameData._STRINGDATA_.GetString( 3014 ), GData.PlayerParams.GetNeedNextVIPLevelPoint(), GData.PlayerParams.GetVIPLevel() + 1 );
            }
        }

        // The title shows the page number, which can differ from the player's own level.
        m_VIPTitle.text = string.Format( FY.GameData._STRINGDATA_.GetString( 3016 ), m_VIPPage );
        // Page text ids run in a row: page 1 is 3017, page 13 is 3029.
        m_VIPContent.text = FY.GameData._STRINGDATA_.GetString( (uint)( 3017 + m_VIPPage - 1 ) );
    }

    /// <summary>
    /// Wrapping is only applied for TW with the VIP switch and for CH regions.
    /// </summary>
    void OnClickPrevBtn(GameObject go)
    {
        // The page is stepped first and then wrapped. For TW with the VIP switch, page 1 goes to 0
        // and then to 6.
        m_VIPPage--;
        if ( ( GData.GetCountry( ) == GameMainObject.Country.TW || GData.GetCountry( ) == GameMainObject.Country.TWT ) && GData.PlayerParams.CheckSystemSwitchFlag( TELRELIN.Network.Protocols.GameClient.GameServer.A2M_SNSwitch.SYSTEM_SWITCH_FLAG.SSF_VIP ) )
        {
            if ( m_VIPPage < 1 )
            {
                m_VIPPage = m_VIPLvMax - 1;
            }
        }
        else if (GData.GetCountry() == GameMainObject.Country.CH ||
            GData.GetCountry() == GameMainObject.Country.CHT ||
            GData.GetCountry() == GameMainObject.Country.CHL )
        {
            // For CH regions, page 1 goes to 0 and then to 13.
            if (m_VIPPage < 1) // 13
            {
                m_VIPPage = m_VIPLvMax;
            }
        }
        // Redraws after every step so the hints follow the new page.
        UpdatePage();
    }

    void OnClickNextBtn(GameObject go)
    {
        // Same order as OnClickPrevBtn. For TW with the VIP switch, page 6 goes to 7 and then to
        // 1.
        m_VIPPage++;
        if ( ( GData.GetCountry( ) == GameMainObject.Country.TW || GData.GetCountry( ) == GameMainObject.Country.TWT ) && GData.PlayerParams.CheckSystemSwitchFlag( TELRELIN.Network.Protocols.GameClient.GameServer.A2M_SNSwitch.SYSTEM_SWITCH_FLAG.SSF_VIP ) )
        {
            if ( m_VIPPage > m_VIPLvMax - 1 )
            {
                m_VIPPage = 1;
            }
        }
        else if (GData.GetCountry() == GameMainObject.Country.CH ||
            GData.GetCountry() == GameMainObject.Country.CHT ||
            GData.GetCountry() == GameMainObject.Country.CHL )
        {
            // For CH regions, page 13 goes to 14 and then to 1.
            if (m_VIPPage > m_VIPLvMax)
            {
                m_VIPPage = 1;
            }
        }
        UpdatePage();
    }
}
