namespace CytaTro.Server.DraroTec
{
    /// <summary>
    /// Names the document store actions.
    /// </summary>
    public class DocStoreAction
    {
        public enum Action
        {
            Unknown,
            Load,
            Save
        }
    }
}
