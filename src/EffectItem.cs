/*
 * Holds an item's transition name, transition time and stay time as strings, and sends changes of
 * the first two to the PlayItem given through SetParent. Each setter ignores a value equal to the
 * current one. Otherwise it stores the value and clears sameOpt when the item is an ImageFileItem.
 * For the name and the time, it also calls the parent's SetEffect with the name and the parsed
 * seconds. Until SetParent is called, changes are only stored.
 */
using System.Xml.Serialization;

namespace CallaFen
{
    public class EffectItem : BindItem
    {
        /// <summary>
        /// Defaults go through the property setters while _parent is still null, so no SetEffect
        /// call is made here.
        /// </summary>
        public EffectItem()
        {
            EffectName = ZjStr.str_Eff_Suiji;
            EffectTime = "1";
            StayTime = "3";
        }

        protected PlayItem _parent;
        public void SetParent(PlayItem item)
        {
            _parent = item;
        }

		protected string _EffectTime;
        public string EffectTime
        {
            get { return _EffectTime; }
            set
            {
                if (value != _EffectTime)
                {
                    _EffectTime = value;
                    if (this is ImageFileItem)
                    {
                        (this as ImageFileItem).sameOpt = false;
                    }
                    // Name and seconds are always sent together, so changing only the time also
                    // resends the current name.
                    if (_parent != null)
                        _parent.SetEffect(_EffectName, EffectSeconds());
                }
            }
        }

        protected string _EffectName;
        public string EffectName
        {
            get { return _EffectName; }
            set
            {
                if (value != _EffectName)
                {
                    _EffectName = value;
                    if (this is ImageFileItem)
                    {
                        (this as ImageFileItem).sameOpt = false;
                    }
					if (_parent != null)
						_parent.SetEffect(_EffectName, EffectSeconds());
                }
            }
        }

        /// <summary>
        /// The transition's length as the parent gets it: values that do not parse, or that fall
        /// below 1, are sent as 1 second.
        /// </summary>
        protected float EffectSeconds()
        {
            // For example "2.5" gives 2.5, while "0.5", "" or "abc" all give 1.
            float tm;
            if (!float.TryParse(_EffectTime, out tm) || tm < 1)
                tm = 1;
            return tm;
        }

        protected string _stayTime;
        public string StayTime
        {
            get { return _stayTime; }
            set
            {
                // Unlike the other two, StayTime never notifies the parent.
                if (value != _stayTime)
                {
                    _stayTime = value;
                    if (this is ImageFileItem)
                    {
                        (this as ImageFileItem).sameOpt = false;
                    }
                }
            }
        }
    }
}
