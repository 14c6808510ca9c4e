// Page helpers that the components call and no host provides.
function scrollToEnd(id) {
    const element = document.getElementById(id);
    if (element) element.scrollTop = element.scrollHeight;
}

// Links inside the alert instructions open through the host's browser, not inside the app.
function openLinksInExternalBrowser() {
    if (window.externalLinksOpened) return;
    window.externalLinksOpened = true;
    document.addEventListener('click', event => {
        const link = event.target.closest('#dynamicHtmlContent a[href]');
        if (!link) return;
        event.preventDefault();
        launchBrowser(link.href);
    });
}

function downloadJson(fileName, data) {
    const url = URL.createObjectURL(new Blob([JSON.stringify(data, null, 2)], { type: 'application/json' }));
    const link = document.createElement('a');
    link.href = url;
    link.download = fileName;
    link.click();
    URL.revokeObjectURL(url);
}
