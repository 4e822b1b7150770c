namespace Sydenor.Backend.Braze
{
    /// <summary>
    /// Message sent to Unity by the page of the Braze web SDK: its kind and its content as JSON.
    /// </summary>
    public class BrazeMsgData
    {
        public string Head;
        public string Json;
    }
}
