/*
 * Event argument types that each carry a single value given at construction: the browse context
 * data, a BoutonAction, or a block parameter entry. ActionSimple and FormBlock raise their events
 * with them.
 */
using System;
using RenviNex;
using TemplateRecord.Block;

namespace TemplateRecord.Block
{

    public class EventArgData : EventArgs
    {
        public readonly object Data;
        public EventArgData(object Data)
        {
            this.Data = Data;
        }
    }

    public class EventArgBoutonAction : EventArgs
    {
        public BoutonAction BoutonAction;
        public EventArgBoutonAction(BoutonAction BoutonAction)
        {
            this.BoutonAction = BoutonAction;
        }
    }

    public class EventArgParametreIBlock : EventArgs
    {
        public BlockParametre.ParametreIBlock ParametreIBlock;
        public EventArgParametreIBlock(BlockParametre.ParametreIBlock ParametreIBlock)
        {
            this.ParametreIBlock = ParametreIBlock;
        }

    }
}
