// Namespaces that the first-commit files import (using) but whose types they do not use.
namespace ralrifen_GestionStock.Metier.Stock { }
namespace ralrifen_GestionStock.Metier.Vente { }
namespace norroZo.plugin { }
