global using System.Collections.Generic;
