# Stand-in for the app.example web server: serves stubs/www on 127.0.0.1 for any host name,
# so that it can be the target of the program's http_proxy. Usage: python3 server.py [port]
import functools, http.server, os, sys, urllib.parse

class Handler(http.server.SimpleHTTPRequestHandler):
    def translate_path(self, path):
        return super().translate_path(urllib.parse.urlsplit(path).path)

root = os.path.join(os.path.dirname(os.path.abspath(__file__)), "www")
port = int(sys.argv[1]) if len(sys.argv) > 1 else 8765
http.server.ThreadingHTTPServer(("127.0.0.1", port), functools.partial(Handler, directory=root)).serve_forever()
