// Stand-in for the national timetable web API and its Keycloak token endpoint.
// It checks the GTFS feeds it is sent; it is bound to 127.0.0.1 by --urls, and the one client it
// knows is given by --ClientId and --ClientSecret (without them, the API asks for no token).
TimeTableApi.TimeTableApiServer.Build(args).Run();
