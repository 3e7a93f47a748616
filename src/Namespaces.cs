// Namespaces the scripts import but take nothing from.
namespace ZenlaTra.Utils { }
namespace ZenlaTra.NGUITools { }
namespace CYTEDEX { }
namespace DataModel { }
namespace FSA { }
namespace BC.Utils { }
namespace BC.Achievements { }
namespace Boxing.Common { }
namespace Scm.Common.XmlConfig { }
namespace BestHTTP.JSON { }
namespace SimpleJSON { }
namespace DG.Tweening.Plugins { }
