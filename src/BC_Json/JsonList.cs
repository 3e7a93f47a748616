/*
 * A parsed JSON array: a plain list holding the values that op produces.
 */
using System.Collections.Generic;

namespace BC_Json
{
	public class JsonList : List<object>
	{
	}
}
