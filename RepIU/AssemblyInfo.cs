// Le démon enregistre les processeurs internes de messages (UMessageFILE, UMessageFTP, UMessageIMSG).
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("RepDaemon")]
