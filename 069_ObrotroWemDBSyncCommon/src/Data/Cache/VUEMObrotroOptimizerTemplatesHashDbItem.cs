using System.ComponentModel.DataAnnotations;

namespace Obrotro.Wem.DBSync.Common.Data.Cache
{
/// <summary>
/// Maps a long IdContent key, marked [Key], to a TemplateHash string, with no site, revision or
/// reserved fields.
/// </summary>
public class VUEMObrotroOptimizerTemplatesHashDbItem
     {
       

        [Key]
        public long IdContent { get; set; }

        public string TemplateHash { get; set; }
    }
}
