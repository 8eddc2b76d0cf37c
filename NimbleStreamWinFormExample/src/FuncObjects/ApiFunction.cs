using System.Collections.Generic;

namespace NimbleStreamWinFormExample.FuncObjects
{
    /// <summary>
    /// A client function as the form lists it: its name, signature, description and parameters.
    /// </summary>
    public class ApiFunction
    {
        public string Name { get; set; }

        public string ExtName { get; set; }

        public string Description { get; set; }

        public List<Parameter> Parameters { get; set; }
    }
}
