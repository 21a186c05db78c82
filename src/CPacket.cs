/*
 * Groups CTag objects into one packet through a single public, mutable list.
 */
using System.Collections.Generic;

namespace TALDAREN
{
    class CPacket
    {
        public List<CTag> m_arTagList = new List<CTag>();
 
    }
}
