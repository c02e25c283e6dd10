/*
 * Bundles a tour's shadow data. The constructor makes sure a non-null shadows dictionary holds a
 * default entry with a title. It also wraps a non-null multimenu price in a new
 * ShadowsMultimenuPrice built from the given one, and leaves the field null otherwise.
 */
using System.Collections.Generic;
using static Core.Utils.TourMetaDataDeserializing.JsonTourMetaData;

namespace Core.Utils.TourMetaDataDeserializing
{
    public class ShadowInfo
    {
        public readonly Dictionary<string, Shadow> shadows;
        
        public readonly ShadowMultimenu[] shadowsMultimenu;
        
        public readonly ShadowsMultimenuPrice shadowsMultimenuPrice;

        public ShadowInfo(Dictionary<string, Shadow> shadows, ShadowMultimenu[] shadowsMultimenu,
            ShadowsMultimenuPrice shadowsMultimenuPrice)
        {
            // The caller's dictionary is kept by reference, so the default entry added or retitled
            // below also shows up in the caller's copy.
            this.shadows = shadows;

            if (this.shadows != null)
            {
                // An existing default entry keeps its data and only gets the default title when
                // its own title is null or empty.
                if (!this.shadows.ContainsKey(Shadow.DefaultId))
                {
                    this.shadows.Add(Shadow.DefaultId, Shadow.DefaultShadow);
                }
                else if(string.IsNullOrEmpty(this.shadows[Shadow.DefaultId].title))
                {
                    this.shadows[Shadow.DefaultId].title = Shadow.DefaultShadow.title;
                }            
            }
            
            this.shadowsMultimenu = shadowsMultimenu;
            
            if(shadowsMultimenuPrice != null)
            {
                this.shadowsMultimenuPrice = new ShadowsMultimenuPrice(shadowsMultimenuPrice);
            }            
        }
    }
}
