/*
 * Builds a context from an XML node: it reads an optional "id" attribute, then turns every child
 * of the "visible" and "hidden" elements into a ContextButton and stores them in two separate
 * lists. Callers can read the live lists through the properties, or take array snapshots from the
 * array methods.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml;
using System;

public class Context {

    private string id_;
    private List<ContextButton> visibleButtons_;
    private List<ContextButton> hiddenButtons_;

    private ContextButton[] visibleButtonArray_;
    private ContextButton[] hiddenButtonArray_;

    public Context(XmlNode contextNode) {
        visibleButtons_ = new List<ContextButton>();
        hiddenButtons_ = new List<ContextButton>();

        // With no "id" attribute, id_ stays null until the ID setter is used.
        if (contextNode.Attributes["id"] != null) { 
            id_ = contextNode.Attributes["id"].InnerText;
        }

        InitButtons(contextNode);
    }

    private void InitButtons(XmlNode contextNode) {
        // Children with any other name are skipped. Buttons keep document order, and a second
        // "visible" or "hidden" element appends to the same list.
        foreach (XmlNode ec in contextNode) {
            if (ec.Name.Equals("visible")) {
                foreach (XmlNode buttonNode in ec) {
                    ContextButton button = new ContextButton(buttonNode);
                    visibleButtons_.Add(button);
                }
            }
            else if (ec.Name.Equals("hidden")) {
                foreach (XmlNode buttonNode in ec) {
                    ContextButton button = new ContextButton(buttonNode);
                    hiddenButtons_.Add(button);
                }
            }
        }
    }

    public List<ContextButton> VisibleButtons {
        get { return visibleButtons_; }
    }

    public ContextButton[] VisibleButtonArray() {
        // Each call allocates a new array and overwrites the cached field, so an array returned
        // earlier keeps its old length if the list changes later.
        visibleButtonArray_ = new ContextButton[visibleButtons_.Count];
        visibleButtons_.CopyTo(visibleButtonArray_);
        return visibleButtonArray_;
    }

    public List<ContextButton> HiddenButtons {
        get { return hiddenButtons_; }
    }

    public ContextButton[] HiddenButtonArray() {
        hiddenButtonArray_ = new ContextButton[hiddenButtons_.Count];
        hiddenButtons_.CopyTo(hiddenButtonArray_);
        return hiddenButtonArray_;
    }

    public string ID {
        set { id_ = value; }
        get { return id_; }
    }
}
