/*
 * Serialized record for a chain of quests: the event flag it is tied to, the list of quest IDs in
 * the chain and an active flag, each exposed as a read-write property.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Pelrania
{
    public class QuestChainData : GameData
    {
        [SerializeField]
        private string            _EventFlag = null;
        [SerializeField]
        private List<String>      _Quests = null;
        [SerializeField]
        private bool              _Active = false;

        public string 	EventFlag { get { return _EventFlag; } set { _EventFlag = value; } }
        public List<String> Quests { get { return _Quests; } set { _Quests = value; } }
        public bool 	Active { get { return _Active; } set { _Active = value; } }
    }
}
