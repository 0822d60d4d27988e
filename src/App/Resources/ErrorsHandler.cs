/*
 * Delegate type for a callback that is handed a collection of errors.
 */
using System.Collections;

namespace App.Resources
{
	internal delegate void ErrorsHandler(ICollection errors);
}
