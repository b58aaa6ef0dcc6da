namespace CytaTro.Utils
{
    /// <summary>
    /// Base of the data loaders that an app hands to BradeVanDispatcherConfiguration.
    /// </summary>
    public abstract class BaseHttpDataLoader
    {
    }
}
