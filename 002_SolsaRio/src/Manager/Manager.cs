/*
 * Abstract base for managers that translate TRedemption items into TService objects, add and
 * update them, compare two TService values for changes, and remove TOffice items. It stores the
 * IOfficeService that subclasses use.
 */
using System;
using Galsator.Common.Rest.Service;

namespace SolsaRio.Manager
{
    public abstract class Manager<TService, TRedemption, TOffice>
    {
        protected IOfficeService officeService;
        public Manager(IOfficeService officeService)
        {
            this.officeService = officeService;
        }
        public abstract String add(TRedemption item, bool persist);
        public abstract String addIfMatterOrEntityAdded(TRedemption item, bool persist);
        public abstract void remove(TOffice item);
        public abstract bool update(TRedemption item);
        public abstract TService translate(TRedemption item, bool setModifiedFlag);
        public abstract bool hasChanged(TService original, TService newObject);
    }
}
