// Namespaces that the first-commit files import (using) but whose types they do not use.
namespace RepMetier.MetierArticle { }
