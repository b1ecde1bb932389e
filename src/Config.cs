/*
 * Holds process-wide sending settings: per-channel weights and an interval default of 100.
 */
namespace SeltaVan
{
    internal static class Config
    {
        /// <summary>
        /// Null until InitSendingWeight runs.
        /// </summary>
        public static double[] SENDING_WEIGHT;
        public static void InitSendingWeight(byte channelNumber, double initialValue)
        {
            SENDING_WEIGHT = new double[channelNumber];
            for (byte c = 0; c < channelNumber; c++) SENDING_WEIGHT[c] = initialValue;
        }
        public static int SENDING_INTERVAL = 100;
    }
}
