// Page script of ZalnoMex.Blazor.MVVM: media queries for MediaQueriesService, new tabs for CancellableNavLink.
window.zalnoMexMediaQueries = {
    matches: function (queries) {
        return queries.map(function (query) { return window.matchMedia(query).matches; });
    },
    listen: function (queries, dotNetReference) {
        queries.forEach(function (query) {
            window.matchMedia(query).addEventListener('change', function () {
                dotNetReference.invokeMethodAsync('OnMediaQueriesChanged', window.zalnoMexMediaQueries.matches(queries));
            });
        });
    }
};

window.openInNewTab = function (url) {
    window.open(url, '_blank');
};
