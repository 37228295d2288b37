/*
 * Builds Unity layer bitmasks from eLayers flags by looking up named layers. It can produce
 * exclusion masks, inclusion masks, or a single layer index.
 */
using UnityEngine;

public static class RaycastMask {
    
    public static int GetMask(eLayers doNotCollideLayers) {
        // Starts with every bit set except bit 31, so layer 31 is never included.
        int mask = int.MaxValue;

        if (doNotCollideLayers.HasFlag(eLayers.CarCollider)) {
            int v = LayerMask.NameToLayer("CarCollider");
            // NameToLayer returns -1 for an undefined layer name; that flag is then ignored.
            if (v != -1) {
                // Clears that layer's bit. For example, a layer at index 9 clears the value 512.
                mask = mask & ~(1 << v);
            }
        }
        if (doNotCollideLayers.HasFlag(eLayers.CarWheel)) {
            int v = LayerMask.NameToLayer("CarWheel");
            if (v != -1) {
                mask = mask & ~(1 << v);
            }
        }
        if (doNotCollideLayers.HasFlag(eLayers.RenderToDepthProxy)) {
            int v = LayerMask.NameToLayer("RenderToDepthProxy");
            if (v != -1) {
                mask = mask & ~(1 << v);
            }
        }

        return mask;
    }

    public static int GetIncludeMask(eLayers collideLayers = eLayers.Car) {
        // Starts empty, so the result contains only the listed layers that exist.
        int mask = 0;

        if (collideLayers.HasFlag(eLayers.CarCollider)) {
            int v = LayerMask.NameToLayer("CarCollider");
            if (v != -1) {
                mask = mask | (1 << v);
            }
        }
        if (collideLayers.HasFlag(eLayers.CarWheel)) {
            int v = LayerMask.NameToLayer("CarWheel");
            if (v != -1) {
                mask = mask | (1 << v);
            }
        }
        if (collideLayers.HasFlag(eLayers.RenderToDepthProxy)) {
            int v = LayerMask.NameToLayer("RenderToDepthProxy");
            if (v != -1) {
                mask = mask | (1 << v);
            }
        }

        return mask;
    }

    /// <summary>
    /// Returns the first matching flag in the order CarCollider, CarWheel, RenderToDepthProxy. It
    /// returns -1 when no flag matches or the layer name is undefined.
    /// </summary>
    public static int GetLayer(eLayers layer) {
        if (layer.HasFlag(eLayers.CarCollider)) {
            return LayerMask.NameToLayer("CarCollider");
        }
        if (layer.HasFlag(eLayers.CarWheel)) {
            return LayerMask.NameToLayer("CarWheel");
        }
        if (layer.HasFlag(eLayers.RenderToDepthProxy)) {
            return LayerMask.NameToLayer("RenderToDepthProxy");
        }

        return -1;
    }
}
