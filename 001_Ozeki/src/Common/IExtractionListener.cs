namespace Ozeki.Common
{
  /// <summary>
  /// Is told about the progress of writing an archive entry out.
  /// </summary>
  public interface IExtractionListener
  {
  }
}
