/*
 * The two device classes CalculateFormFactor chooses between by screen diagonal.
 */
namespace UnityEngine.Cloud {
    internal enum FormFactor {
        Phone,
        Tablet
    }
}
