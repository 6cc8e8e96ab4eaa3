// The command files written with file-scoped namespaces rely on these project-wide imports.
global using System;
global using System.Collections.Generic;
global using System.IO;
global using System.Linq;
global using System.Threading;
global using System.Threading.Tasks;
global using Microsoft.Extensions.Logging;
global using JALRINIX.Common;
