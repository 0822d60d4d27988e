/*
 * Contract for a variable collection that defines, counts and reads normal variables, writes input
 * variables per parameter set, and reads output variables.
 */
using System.Collections;

namespace App.Core
{
	internal interface IVariableCollection : ICollection, IEnumerable
	{
		void defineNormalVariables(WireWriter writer);

		int countNormalVariables();

		bool hasNormalVariables();

		void readNormalVariables(WireReader reader, int rowCount);

		void writeInputVariables(WireWriter writer, int paramSet);

		void readOutputVariables(WireReader reader);
	}
}
