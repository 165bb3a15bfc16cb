// Stand-in for EPiServer CMS: the dialog that its dialog pages reach through EPi.GetDialog().
// The return value is kept in sessionStorage, so that it outlasts a postback of the dialog.
var EPi = {
    GetDialog: function () {
        if (!EPi._dialog) {
            var stored = sessionStorage.getItem("EPi.returnValue");
            var dialog = EPi._dialog = {
                returnValue: stored ? JSON.parse(stored) : {},
                Close: function (value) {
                    dialog.closed = true;
                    sessionStorage.removeItem("EPi.returnValue");
                    window.returnValue = value;
                    window.close();
                }
            };
            window.addEventListener("beforeunload", function () {
                if (!dialog.closed) {
                    sessionStorage.setItem("EPi.returnValue", JSON.stringify(dialog.returnValue));
                }
            });
        }
        return EPi._dialog;
    }
};
