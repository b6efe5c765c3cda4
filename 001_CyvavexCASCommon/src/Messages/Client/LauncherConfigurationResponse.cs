/*
 * Returns the launcher configuration model, and its text form embeds the model's own ToString
 * output inside braces.
 */
using System.Text;
using Cyvavex.CAS.Common.Messages.Client.Model;
using Cyvavex.CAS.Common.Messages.Common;

namespace Cyvavex.CAS.Common.Messages.Client
{
    public class LauncherConfigurationResponse : MessageBase
	{
        public LauncherConfigurationModel Model { get; set; }

        public override string ToString()
        {
            var sb = new StringBuilder("LauncherConfigurationResponse {");
            // A null Model gives LauncherConfigurationResponse {}.
            if (this.Model != null)
            {
                sb.Append($"{this.Model}");
            }

            sb.Append("}");
            return sb.ToString();
        }
    }
}
