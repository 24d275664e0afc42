/*
 * Lets a setup step report whether its input is acceptable, as ActivationPathControl.IsValidated
 * does.
 */
using Host;
using a;

namespace Validation
{
    internal interface IValidatable
    {

        bool IsValidated();
    }
}
