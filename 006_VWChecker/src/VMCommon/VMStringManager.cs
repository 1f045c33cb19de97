namespace VMCommon
{
    public class VMStringManager
    {
        /// <summary>
        /// The key that VMDeviceId.getDeviceId answers to; any other key gets no device id.
        /// </summary>
        public const string constDefaultLibName = "VWChecker";
    }
}
