/*
 * Wraps a ThumbtackDetailDto for data binding and exposes its id, time, note text and whether it
 * has a voice URL as notifying properties. Replacing Thumbtack announces every derived property at
 * once, while the time and note setters write straight into the wrapped object. The class also
 * maintains the thumbtack's MaterialLocations list. The first request for a material adds an entry
 * seeded from that material's current layout, and the entry can later be removed on request.
 */
using VALNOTEC.Core.Models;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace VALNOTEC.Client.Models
{
    public class ThumbtackRack : Caliburn.Micro.PropertyChangedBase
    {
        private ThumbtackDetailDto thumbtack;
        public ThumbtackRack(ThumbtackDetailDto thumbtack)
        {
            Thumbtack = thumbtack;
        }
        public ThumbtackDetailDto Thumbtack
        {
            get
            {
                return thumbtack;
            }
            set
            {
                // This is the static object.Equals, so assigning the same instance raises no
                // notifications.
                if (Equals(thumbtack, value))
                {
                    return;
                }

                thumbtack = value;
                // Id, HaveVoice, ThumbtackTime and Notes all read from the wrapped object, so each
                // is announced when that object is swapped.
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Id)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(HaveVoice)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(ThumbtackTime)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Notes)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Thumbtack)));
            }
        }

        public Guid Id
        {
            get
            {
                return Thumbtack.Id;
            }
        }

        public bool HaveVoice
        {
            get
            {
                // False when there is no thumbtack or when its VoiceUrl is null, empty or
                // whitespace.
                if (Thumbtack == null)
                    return false;

                return !string.IsNullOrWhiteSpace(Thumbtack.VoiceUrl);
            }
        }

        public DateTime? ThumbtackTime
        {
            get
            {
                return Thumbtack.Time;
            }
            set
            {
                // Equal values, including both null, leave the object untouched and raise nothing.
                if (ThumbtackTime == value)
                {
                    return;
                }

                if (Thumbtack.Time == value) { return; }
                Thumbtack.Time = value;
                NotifyOfPropertyChange("ThumbtackTime");
            }
        }

        public string Notes
        {
            get
            {
                return Thumbtack?.Name;
            }
            set
            {
                if (Thumbtack.Name == value) { return; }
                Thumbtack.Name = value;
                NotifyOfPropertyChange("Notes");
            }
        }

        /// <summary>
        /// Returns this material's location entry and creates the list if it is missing. When no
        /// entry matches the material id, it adds one with a new id, the current local time and the
        /// material's current size, position and hidden flag. An existing entry is returned as it
        /// is, without being refreshed from the material.
        /// </summary>
        public MaterialLocationDto EnsureMaterialLocationExist(MaterialViewModel material)
        {
            if (material is null)
            {
                throw new ArgumentNullException(nameof(material));
            }

            if (Thumbtack.MaterialLocations == null) { Thumbtack.MaterialLocations = new(); }
            var res = Thumbtack.MaterialLocations.FirstOrDefault((dd) => dd.MaterialId == material.Id);
            if (res == null)
            {
                res = new MaterialLocationDto()
                {
                    Id = Guid.NewGuid(),
                    ThumbTackId = Thumbtack.Id,
                    MaterialId = material.Id,
                    CreateTime = DateTime.Now,
                    Width = material.Width,
                    Height = material.Height,
                    Left = material.Left,
                    Top = material.Top,
                    IsHidden = material.IsHidden,
                };
                Thumbtack.MaterialLocations.Add(res);
            }
            return res;
        }

        /// <summary>
        /// Removes only the first entry whose MaterialId matches; a missing list is first created
        /// empty, and an absent entry is ignored.
        /// </summary>
        internal void RemoveMaterialLocation(MaterialViewModel material)
        {
            if (material is null)
            {
                throw new ArgumentNullException(nameof(material));
            }

            if (Thumbtack.MaterialLocations == null) { Thumbtack.MaterialLocations = new(); }
            var res = Thumbtack.MaterialLocations.FirstOrDefault((dd) => dd.MaterialId == material.Id);
            if (res != null)
            {
                Thumbtack.MaterialLocations.Remove(res);
            }
        }
    }
}
