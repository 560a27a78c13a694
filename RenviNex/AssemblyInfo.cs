// Le démon échange avec son parent les travaux tels qu'ils sont en base (RepJob._UpdateBase décide s'ils gardent leurs instructions).
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("RepDaemon")]
