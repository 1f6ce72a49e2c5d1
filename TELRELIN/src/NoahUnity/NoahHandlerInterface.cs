namespace NoahUnity
{
    /// <summary>
    /// Contract for the callbacks the game receives from the advertising and rewards service. Each
    /// callback takes its payload as a single string, except On15minutes, which takes none.
    /// </summary>
    public interface NoahHandlerInterface
    {
        void On15minutes();
        void OnCommit(string arg);
        void OnConnect(string arg);
        void OnDelete(string arg);
        void OnGetPoint(string arg);
        void OnGUID(string arg);
        void OnPurchased(string arg);
        void OnUsedPoint(string arg);

        /// <summary>
        /// 배너 뷰 콜백
        /// </summary>
        void OnBannerView(string arg);

        /// <summary>
        /// 리뷰 콜백
        /// </summary>
        void OnReview(string arg);

        /// <summary>
        /// 리워드 뷰 콜백
        /// </summary>
        void OnRewardView(string arg);

        /// <summary>
        /// 오퍼월 콜백
        /// </summary>
        void OnOffer(string arg);

        /// <summary>
        /// 샵 콜백 관련
        /// </summary>
        void OnShop(string arg);

        /// <summary>
        /// An implementing class must declare this member with exactly this name, spelling
        /// included.
        /// </summary>
        void NoahBannerWallViewControllerDidFnish(string arg);

    }
}
