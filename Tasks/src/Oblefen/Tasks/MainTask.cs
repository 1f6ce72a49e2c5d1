/*
 * Keeps the in-game session in step with the map server. When the task is added, it opens the main
 * screen and asks for the main-window data. HandleMessage then unpacks each server answer, writes
 * it into GData.PlayerParams and redraws whatever screens show it. RefreshAllBuyItemWnd is the
 * shared redraw step after a change, and shop windows reach it again through the static m_MainTask
 * when their draw animation closes. Only the most recently added instance is reachable through
 * m_MainTask.
 */
using System.Collections.Generic;
using UnityEngine;
using FY.NetworkTasks;
using TELRELIN.Network;
using TELRELIN.Network.Protocols.GameClient.GameServer;

namespace Oblefen.Tasks
{
    /// <summary>
    /// 主任務: runs while the player is in the game; it opens the main screen and takes the map
    /// server's answers.
    /// </summary>
    public class MainTask : FY.Tasks.Base.Task
    {
        /// <summary>
        /// Set in OnAddTask and cleared in OnRelease only by the same instance, so releasing an
        /// older task never clears a newer one's registration. The shop windows read it to call
        /// RefreshAllBuyItemWnd.
        /// </summary>
        public static MainTask m_MainTask;
        /// <summary>
        /// True when the task is created for a reconnect; its only effect is to stop OnAddTask from
        /// posting the load request.
        /// </summary>
        private bool m_bReconnect;

        public MainTask(int priority, bool reconnect) : base(FY.Tasks.Base.TaskType.MainTask, priority)
        {
            m_bReconnect = reconnect;
        }

        public override void OnAddTask()
        {
            m_MainTask = this;
            if (MainScreen.self == null)
                MainScreen.Create();
            // A reconnect has queued this request already (ResendProtocol).
            if (!m_bReconnect)
                NetworkTask.PostPacket(new C2M_LoadMainWndData());
            // Draws the screen from the data already held, before the load answer arrives; the
            // answer's handler refreshes it again through RefreshAllBuyItemWnd.
            MainScreen.self.Refresh();
        }

        public override void OnRelease()
        {
            if (m_MainTask == this)
                m_MainTask = null;
        }

        public void ReleaseTask()
        {
            GData.ReleaseTask(this);
        }

        /// <summary>
        /// Only protocol messages are handled, every path returns null, and a protocol id with no
        /// case here is ignored. Each case unpacks protocol.Data into a new packet of its own type.
        /// </summary>
        public override object HandleMessage(FY.Tasks.Base.Message msg)
        {
            if (msg.ID != TitleTask.Message_Protocol)
                return null;
            ProtocolBase protocol = (ProtocolBase)msg.Param;
            PlayerParams player = GData.PlayerParams;
            switch (protocol.ID)
            {
                case M2C_LoadMainWndData.Protocol_ID:
                    {
                        M2C_LoadMainWndData p = new M2C_LoadMainWndData();
                        p.Unpack(protocol.Data);
                        player.LoadSelfData(p.SelfData);
                        // The server time must be set before RefreshTimeShop, which reads it back
                        // through GetServerTimeTicks.
                        player.SetServerTime(p.lServerTime);
                        player.LoadItems(p.cItems);
                        // The hero array is copied into a new list, so the AddRange of later draws
                        // grows this list and not the packet's array.
                        player.m_Heros = new System.Collections.Generic.List<DB_HERO_DATA>(p.cHeros);
                        player.m_DBShopFlag = p.ShopFlag;
                        player.m_MyPvPBattleData = p.PvPData;
                        player.m_MyPvEBattleData = p.PvEData;
                        player.m_nFriendCanPushCount = p.nFriendCanPushCount;
                        FY.GameData._SHOPDATA_.RefreshTimeShop(player.GetServerTimeTicks());
                        RefreshAllBuyItemWnd();
                        break;
                    }
                case M2C_BuyShopItem.Protocol_ID:
                    {
                        M2C_BuyShopItem p = new M2C_BuyShopItem();
                        p.Unpack(protocol.Data);
                        // A nonzero cResult means the purchase failed: only the note is shown, and
                        // none of the player's data changes.
                        if (p.cResult != 0)
                        {
                            MainScreen.SendNote(1216);
                            break;
                        }
                        player.LoadSelfData(p.SelfData);
                        player.LoadItems(p.cItems);
                        player.m_DBShopFlag = p.ShopFlag;
                        RefreshAllBuyItemWnd();
                        break;
                    }
                case M2C_DrawCard.Protocol_ID:
                    {
                        M2C_DrawCard p = new M2C_DrawCard();
                        p.Unpack(protocol.Data);
                        // The heroes are stored whether or not a shop window is open, and only the
                        // first active window in the order charm, buy, PvP, PvE, random plays the
                        // draw. No redraw happens here; it is left to the animation's close, as in
                        // PvEShopWnd.CloseDrawCardAnim.
                        player.m_Heros.AddRange(p.cHeros);
                        // The shop window that is open shows the draw.
                        if (CharmShopWnd.m_Self != null && CharmShopWnd.m_Self.gameObject.activeSelf)
                            CharmShopWnd.m_Self.M2C_DrawCard(p.cHeros);
                        else if (BuyShopWnd.m_Self != null && BuyShopWnd.m_Self.gameObject.activeSelf)
                            BuyShopWnd.m_Self.M2C_DrawCard(p.cHeros);
                        else if (PvPShopWnd.m_Self != null && PvPShopWnd.m_Self.gameObject.activeSelf)
                            PvPShopWnd.m_Self.M2C_DrawCard(p.cHeros);
                        else if (PvEShopWnd.m_Self != null && PvEShopWnd.m_Self.gameObject.activeSelf)
                            PvEShopWnd.m_Self.M2C_DrawCard(p.cHeros);
                        else if (RandomShopWnd.m_Self != null && RandomShopWnd.m_Self.gameObject.activeSelf)
                            RandomShopWnd.m_Self.M2C_DrawCard(p.cHeros);
                        break;
                    }
                case M2C_BuyPvPArticle.Protocol_ID:
                    {
                        M2C_BuyPvPArticle p = new M2C_BuyPvPArticle();
                        p.Unpack(protocol.Data);
                        // Same failure rule as the shop purchase, with its own note; on success
                        // only the PvP data and items change.
                        if (p.cResult != 0)
                        {
                            MainScreen.SendNote(8229);
                            break;
                        }
                        player.m_MyPvPBattleData = p.PvPData;
                        player.LoadItems(p.cItems);
                        RefreshAllBuyItemWnd();
                        break;
                    }
                case M2C_BuyPvEArticle.Protocol_ID:
                    {
                        M2C_BuyPvEArticle p = new M2C_BuyPvEArticle();
                        p.Unpack(protocol.Data);
                        if (p.cResult != 0)
                        {
                            MainScreen.SendNote(8229);
                            break;
                        }
                        player.m_MyPvEBattleData = p.PvEData;
                        player.LoadItems(p.cItems);
                        RefreshAllBuyItemWnd();
                        break;
                    }
                case M2C_InAppBilling.Protocol_ID:
                    {
                        M2C_InAppBilling p = new M2C_InAppBilling();
                        p.Unpack(protocol.Data);
                        player.LoadSelfData(p.SelfData);
                        // The pending purchase list is emptied once the server has credited the
                        // purchase, and only then does the buy-point window redraw its state.
                        BuyPointWnd.m_Iabs.Clear();
                        if (BuyPointWnd.m_Self != null)
                            BuyPointWnd.m_Self.UpdatePurchaseState();
                        RefreshAllBuyItemWnd();
                        break;
                    }
                case M2C_GetPvPReview.Protocol_ID:
                    {
                        M2C_GetPvPReview p = new M2C_GetPvPReview();
                        p.Unpack(protocol.Data);
                        // Relies on MainScreen.self, which OnAddTask makes sure exists.
                        MainScreen.self.ShowPvPReview(p.cReviews);
                        break;
                    }
                case M2C_LoadLevelRankTable.Protocol_ID:
                    {
                        M2C_LoadLevelRankTable p = new M2C_LoadLevelRankTable();
                        p.Unpack(protocol.Data);
                        MainScreen.self.ShowLevelRanking(p.cRanks);
                        break;
                    }
                case M2C_BSGameBilling.Protocol_ID:
                    {
                        M2C_BSGameBilling p = new M2C_BSGameBilling();
                        p.Unpack(protocol.Data);
                        // The sku and trade number are passed on only when the buy-point window
                        // exists; otherwise the answer is dropped.
                        if (BuyPointWnd.m_Self != null)
                            BuyPointWnd.m_Self.TalkToBSGameSDK(p.iabSku, p.out_trade_no);
                        break;
                    }
            }
            return null;
        }

        /// <summary>
        /// 刷新商店: the open shop windows and the main screen show the player's new figures.
        /// </summary>
        public void RefreshAllBuyItemWnd()
        {
            if (MainScreen.self != null)
                MainScreen.self.Refresh();
            // Each shop window is redrawn only when it exists and is active; ObjShow(true)
            // rebuilds its entries from the stored data.
            if (BuyShopWnd.m_Self != null && BuyShopWnd.m_Self.gameObject.activeSelf)
                BuyShopWnd.m_Self.ObjShow(true);
            if (PvPShopWnd.m_Self != null && PvPShopWnd.m_Self.gameObject.activeSelf)
                PvPShopWnd.m_Self.ObjShow(true);
            if (PvEShopWnd.m_Self != null && PvEShopWnd.m_Self.gameObject.activeSelf)
                PvEShopWnd.m_Self.ObjShow(true);
            // The charm shop gets no rebuild; only its charm count label is updated.
            if (CharmShopWnd.m_Self != null && CharmShopWnd.m_Self.gameObject.activeSelf)
                CharmShopWnd.m_Self.m_CharmNumber.text = GData.PlayerParams.m_SelfData.nCharms.ToString();
            if (RandomShopWnd.m_Self != null && RandomShopWnd.m_Self.gameObject.activeSelf)
            {
                // Its slots and blessing are built on a window's first show: a new window shows the new flag.
                Transform parent = RandomShopWnd.m_Self.transform.parent;
                Vector3 pos = RandomShopWnd.m_Self.transform.localPosition;
                // Create makes a new window that becomes RandomShopWnd.m_Self, and the parent and
                // local position read from the old window put the new one in the same place.
                RandomShopWnd.Create("RandomShopWnd", "ResGUI/RandomShopWnd/");
                RandomShopWnd.m_Self.transform.parent = parent;
                RandomShopWnd.m_Self.transform.localPosition = pos;
                RandomShopWnd.m_Self.ObjShow(true);
                // The old window's quantity window is gone, and its back key with it.
                List<KeyValuePair<BackKeys.BackBtnType, BackKeys.BackBtnType>> stack = MainScreen.self.m_BackKeys.m_Stack;
                // The back-key stack is a list whose last element is the top. Only that one entry
                // is popped, and only when its Value is SELECT_NUM_WND; an empty stack is left
                // alone.
                if (stack.Count > 0 && stack[stack.Count - 1].Value == BackKeys.BackBtnType.SELECT_NUM_WND)
                    stack.RemoveAt(stack.Count - 1);
            }
        }
    }
}
