/*
 * Declares two event handlers on a MyDataPage subclass; both handler bodies are empty.
 */
using System;

public class ShiftAssign : MyDataPage {
    protected void Page_Load(object sender, EventArgs e) {
    }

    protected void ddlSearchQueue_SelectedIndexChanged(object sender, EventArgs e) {
    }
}
