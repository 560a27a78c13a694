// Namespaces that the first-commit files import (using) but whose types they do not use.
namespace RenviNex.Item { }
namespace RenviNex.API { }
namespace RenviNex.Wrapper.Article.Price.Search { }
namespace RenviNex.Fonctions { }
namespace RenviNex.SQLDataManagement { }
namespace RenviNex.Replicateur { }
namespace RenviNex.Replication.Dll { }
namespace RenviNex.Utilitaire.TacheCron.PlugIns { }
// Framework namespaces imported only by RenviNex files.
namespace RepCommon.API.Replication.Requin.Operations { }
namespace RepCommon.Converter { }
namespace RepCommon.Routing { }
namespace RepCommon.Ihm { }
namespace RepClient.Environnement { }
namespace TemplateObjet.Net { }
