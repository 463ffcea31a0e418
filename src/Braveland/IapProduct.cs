namespace Braveland
{
	/// <summary>
	/// A product of the platform's in-app store, as IapManager.RequestProducts hands them out.
	/// </summary>
	public class IapProduct
	{
	}
}
