/*
 * Describes the tile feed as a list of rows, each an array of Element descriptors whose widths are
 * measured in sixths of a row. Element factories build event, shop, divider, link, support and
 * placeholder entries. AddRow resolves Auto widths by splitting the leftover space, logs rows that
 * don't total six, and marks the layout invalid if any placeholder appears. AddElements packs a
 * flat list into alternating rows of two and three, and RaceEventList collects the events back out
 * in row order.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TileLayout : List<TileLayout.Element[]>
{
    public enum ElementType : int
    {
        Event,
        Shop,
        Divider,
        Link,
        Helpshift,
        Placeholder
    };

    /// <summary>
    /// Values are sixths of a row, so Full is 6 and the widths in a correct row add up to 6; Auto
    /// (0) means AddRow works out the width.
    /// </summary>
    public enum ElementWidth : int
    {
        Auto = 0,
        OneThird = 2,
        Half = 3,
        TwoThirds = 4,
        Full = 6,
    };

    public class Element
    {
        public ElementType Type { get; private set; }
        public ElementWidth Width { get; private set; }
        public RaceEvent RaceEvent { get; private set; }
        public LinkTileDefinition LinkDefinition { get; private set; }
        public EventDivider.Icon DividerIcon { get; private set; }
        public string TextId { get; private set; }

        public static Element Event(RaceEventInfo info)
        {
            return Event(info, ElementWidth.Auto);
        }

        /// <summary>
        /// An info with no event, such as the default one returned for a missing tag, becomes a
        /// placeholder of the same width instead.
        /// </summary>
        public static Element Event(RaceEventInfo info, ElementWidth width)
        {
            RaceEvent raceEvent = info.Event;
            if (raceEvent == null)
            {
                return Placeholder(width);
            }

            Element element = new Element();
            element.Type = ElementType.Event;
            element.Width = width;
            element.RaceEvent = raceEvent;
            return element;
        }

        /// <summary>
        /// Shop tiles default to one third of a row rather than Auto.
        /// </summary>
        public static Element Shop()
        {
            return Shop(ElementWidth.OneThird);
        }

        public static Element Shop(ElementWidth width)
        {
            Element element = new Element();
            element.Type = ElementType.Shop;
            element.Width = width;
            return element;
        }

        public static Element Divider(string textId, EventDivider.Icon icon)
        {
            return Divider(textId, icon, ElementWidth.Auto);
        }

        public static Element Divider(string textId, EventDivider.Icon icon, ElementWidth width)
        {
            Element element = new Element();
            element.Type = ElementType.Divider;
            element.Width = width;
            element.TextId = textId;
            element.DividerIcon = icon;
            return element;
        }

        public static Element Link(LinkTileDefinition linkDefinition)
        {
            return Link(linkDefinition, ElementWidth.Auto);
        }

        public static Element Link(LinkTileDefinition linkDefinition, ElementWidth width)
        {
            Element element = new Element();
            element.Type = ElementType.Link;
            element.Width = width;
            element.LinkDefinition = linkDefinition;
            return element;
        }

        public static Element Helpshift()
        {
            return Helpshift(ElementWidth.Auto);
        }

        public static Element Helpshift(ElementWidth width)
        {
            Element element = new Element();
            element.Type = ElementType.Helpshift;
            element.Width = width;
            return element;
        }

        public static Element Placeholder(ElementWidth width)
        {
            Element element = new Element();
            element.Type = ElementType.Placeholder;
            element.Width = width;
            return element;
        }

        public void SetWidth(int width)
        {
            // AddRow calls this with the computed Auto share, which can be a number with no named
            // member, such as 1 or 5.
            ElementWidth value = EnumUtils.GetValue<ElementWidth>(width);
            EnumUtils.CheckValid<ElementWidth>(value, false);
            Width = value;
        }
    }

    public TileLayout()
    {
        Valid = true;
    }

    public bool Valid { get; private set; }

    public void AddRow(params Element[] elements)
    {
        // Starts from the full six sixths and subtracts each fixed width; an out-of-range width is
        // logged and not subtracted.
        int availableWidth = (int)ElementWidth.Full;
        int autoCount = 0;
        foreach (Element element in elements)
        {
            if (element.Type == ElementType.Placeholder)
            {
                // A single placeholder anywhere marks the whole layout invalid, but the row is
                // still added.
                Valid = false;
            }

            if (element.Width == ElementWidth.Auto)
            {
                ++autoCount;
            }
            else
            {
                int width = (int)element.Width;
                if (width < 1 || width > (int)ElementWidth.Full)
                {
                    Debug.LogError("Width of {0} element is {1:N0}!", element.Type, width);
                }
                else
                {
                    availableWidth -= width;
                }
            }
        }

        if (autoCount > 0)
        {
            // E.g. one Shop (2) plus two Auto elements leaves 4, so each Auto element gets 2.
            // Three Auto elements with 4 left would log here, and integer division would give each
            // of them 1, which also trips the minimum check.
            if ((availableWidth % autoCount) != 0)
            {
                Debug.LogError(Topic.Clerical, "Row has {0}/6 width left, which doesn't divide evenly across the {1}", availableWidth, Int32Extensions.Item(autoCount, "auto-width element"));
            }

            int autoWidth = availableWidth / autoCount;
            if (autoWidth < (int)ElementWidth.OneThird)
            {
                Debug.LogError(Topic.Clerical, "Tiles don't fit on row, each would be {0}/6 wide but minimum is 2/6", autoWidth);
            }

            foreach (Element element in elements)
            {
                if (element.Width == ElementWidth.Auto)
                {
                    element.SetWidth(autoWidth);
                }
            }
        }

        // Re-sums the final widths, so a remainder lost in an uneven Auto split, or a skipped
        // out-of-range width, shows up here as a bad total.
        availableWidth = 0;
        foreach (Element element in elements)
        {
            availableWidth += (int)element.Width;
        }

        if (availableWidth != (int)ElementWidth.Full)
        {
            Debug.LogError(Topic.Clerical, "Tile row has bad width: {0} != 6", availableWidth);
        }

        // The row is appended even when errors were logged, because the checks only report.
        this.Add(elements);
    }

    public void AddElements(List<Element> elements)
    {
        // Rows alternate between two and three elements, and start with two only when the count
        // leaves a remainder of 2 when divided by 5; e.g. 7 elements give rows of 2, 3 and 2, and
        // 6 give rows of 3, 2 and 1.
        bool isOdd = (elements.Count % 5) == 2;

        while (elements.Count > 0)
        {
            if (elements.Count == 1)
            {
                // A lone leftover element gets a row to itself, and continue re-tests the loop,
                // which then ends on the empty list.
                AddRow(elements.TakeAt(0));
                continue;
            }

            if (isOdd)
            {
                AddRow(elements.TakeAt(0), elements.TakeAt(0));
            }
            else
            {
                AddRow(elements.TakeAt(0), elements.TakeAt(0), elements.TakeAt(0));
            }

            isOdd = !isOdd;
        }
    }

    public List<RaceEvent> RaceEventList()
    {
        List<RaceEvent> events = new List<RaceEvent>();
        // Walks the rows in insertion order, so events come out top to bottom and left to right;
        // placeholders and other tile types are skipped.
        foreach (var row in this)
        {
            foreach (var element in row)
            {
                if (element.Type == ElementType.Event)
                {
                    var raceEvent = element.RaceEvent;
                    if (raceEvent != null)
                    {
                        events.Add(raceEvent);
                    }
                }
            }
        }
        return events;
    }
}
