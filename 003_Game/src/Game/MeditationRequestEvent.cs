namespace Game
{
    /// <summary>
    /// The player changes that can change which ads suit them: new ad segment data from the server,
    /// a new level or a purchase. Each asks the ad mediation again for the active player.
    /// </summary>
    public static class MeditationRequestEvent
    {
        public static void newSegmentData()
        {
            requestMediation();
        }

        public static void levelChanged()
        {
            requestMediation();
        }

        public static void purchaseMade()
        {
            requestMediation();
        }

        private static void requestMediation()
        {
            AdDataRequester.requestMediationData(GameServerState.Instance.getActivePlayer());
        }
    }
}
